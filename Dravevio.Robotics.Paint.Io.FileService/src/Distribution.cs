/*
 * Holders for distribution rules. A Distribution names one target machine, an action and whether
 * the connection is direct. A DistributionFolderSet holds the rules for a whole special folder
 * together with exclude patterns, and for a given file name returns a DistributionSet carrying its
 * distribution list unless the name matches an exclusion.
 */
using System.Collections.Generic;
using Dravevio.Robotics.Paint.Io.FileServiceShared;

namespace Dravevio.Robotics.Paint.Io.FileService 
{
    public class Distribution
    {
        private readonly string _machineId;
        private readonly DistributionAction _action;
        private readonly bool _directConnection;

        public Distribution(string machineId, DistributionAction action, bool directConnection)
        {
            _machineId = machineId;
            _action = action;
            _directConnection = directConnection;
        }

        public string MachineId
        {
            get { return _machineId; }
        }

        public DistributionAction Action
        {
            get { return _action; }
        }

        public bool DirectConnection
        {
            get { return _directConnection; }
        }
    }

    public class DistributionFolderSet
    {
        private readonly string _machineId;
        private readonly SpecialFolderId _specialFolderId;
        /// <summary>
        /// Both lists are stored by reference, not copied, so later changes by the caller show up
        /// here, and every DistributionSet from Get shares the same distribution list.
        /// </summary>
        List<string> _excludeList;
        List<Distribution> _distributionList;

        public DistributionFolderSet(string machineId, SpecialFolderId specialFolderId,
            List<Distribution> distributionList, List<string> excludeList)
        {
            _machineId = machineId;
            _specialFolderId = specialFolderId;
            _excludeList = excludeList;
            _distributionList = distributionList;
        }

        public DistributionSet Get(string filename)
        {
            // An excluded name gives null rather than an empty set, so callers must check for
            // null; any other name gets the full folder list.
            if (MatchExcludeList(filename))
                return null;

            return new DistributionSet(filename, _distributionList);
        }

        /// <summary>
        /// Stops at the first matching pattern; an empty exclude list excludes nothing, and a null
        /// list throws on foreach.
        /// </summary>
        private bool MatchExcludeList(string filename)
        {
            foreach (string excludePattern in _excludeList)
            {
                if (PatternMatcher.StrictMatchPattern(excludePattern, filename))
                    return true;
            }
            return false;
        }
    }

    public class DistributionSet
    {
        /// <summary>
        /// The file name given at construction; RemoteDistributionServices fills it from the
        /// service reply.
        /// </summary>
        private readonly string _originalFile;
        private readonly List<Distribution> _distributionList;

        public DistributionSet(string originalFile, List<Distribution> distributionList)
        {
            _originalFile = originalFile;
            _distributionList = distributionList;
        }

        public string OriginalFile
        {
            get { return _originalFile; }
        }

        public List<Distribution> DistributionList
        {
            get { return _distributionList; }
        }
    }
}
