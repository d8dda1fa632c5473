/*
 * A lazily created singleton that forwards distribution queries to the client held by Controller
 * and turns the service's reply contracts into this assembly's Distribution, DistributionSet and
 * DistributionFolderSet. Service faults become DistributionServiceException. Communication
 * failures force a full reconnect through Controller, then the same call is made again. Program
 * mirroring goes to a shared helper, and any error from it is rethrown as a
 * DistributionServiceException that keeps only the message.
 */
using System;
using System.IO;
using Dravevio.Robotics.Paint.Io.FileServiceShared;
namespace Dravevio.Robotics.Paint.Io.FileService 
{
    public class RemoteDistributionServices
    {
        static RemoteDistributionServices _current = null;
        /// <summary>
        /// Indexed by the SpecialFolderId's integer value, so this order must match the enum
        /// values; for example, IndexFiles maps to "IndexFiles" only if its value is 4.
        /// </summary>
        private static readonly string[] _specialFolderName = new string [] { "ProgramFiles", "AliasFiles", "ColorChangeFiles", "BrushFiles", "IndexFiles" };

        public static RemoteDistributionServices Current
        {
            get { return _current?? (_current = new RemoteDistributionServices());}
        }
        private RemoteDistributionServices() {  }

        private DistributionServiceServiceClient GetDistributionServiceClient()
        {
            return Controller.Current.GetDistributionServiceClient();
        }

        private void WaitReady(Exception ex)
        {
            // Sets the error state and runs the full restart synchronously on the caller's thread;
            // when setup gives up, that exception leaves the calling method.
            Controller.Current.SetErrorStateAndReconnect(ex);
        }

        public Stream MirrorProgram(Stream stream)
        {
            try
            {
                return FileServiceShared.MirrorProgram.Current.MirrorMainProgram(stream);
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception type and stack trace are
                // dropped.
                throw new DistributionServiceException(ex.Message);
            }
        }
        
        #region DISTRIBUTIONSERVICE
        public DistributionFolderSet GetDistributionFolderSet(string machineId, SpecialFolderId specialFolderId)
        {
            try
            {
                // Passes an empty file path, whereas GetDistributionSet rejects one.
                var distributionSet = GetDistributionServiceClient().GetDistributionSet(machineId, GetSpecialFolderName(specialFolderId), "");
                if (distributionSet != null)
                {
                    var excludeList = new System.Collections.Generic.List<string>();
                    // Copied into new lists, so the result shares no collections with the reply.
                    foreach (var exclude in distributionSet.ExcludeList)
                    {
                        excludeList.Add(exclude);
                    }

                    var distributionList = new System.Collections.Generic.List<Distribution>();
                    foreach (var distribution in distributionSet.DistributionList)
                    {
                        // The action is cast by number, so both action enums must keep the same
                        // values.
                        distributionList.Add(new Distribution(distribution.MachineId, (DistributionAction)distribution.Action, distribution.DirectConnection));
                    }
                    return new DistributionFolderSet(machineId, specialFolderId, distributionList, excludeList);
                }
                return null;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // first, or faults would be treated as lost connections and retried.
                throw new DistributionServiceException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Retries by recursion, which ends only when a call succeeds, a fault comes back,
                // or the reconnect throws.
                WaitReady(ex);
                return GetDistributionFolderSet(machineId, specialFolderId);
            }
        }

        public DistributionSet GetDistributionSet(string machineId, SpecialFolderId specialFolderId, string filePath)
        {
            // A null path throws NullReferenceException here, outside the try.
            if (filePath.Length == 0)
                throw new DistributionServiceException("File path is missing");
            try
            {
                var distributionSet = GetDistributionServiceClient().GetDistributionSet(machineId, GetSpecialFolderName(specialFolderId), filePath);
                if (distributionSet != null)
                {
                    var distributionList = new System.Collections.Generic.List<Distribution>();
                    foreach (var distribution in distributionSet.DistributionList)
                    {
                        distributionList.Add(new Distribution(distribution.MachineId, (DistributionAction)distribution.Action, distribution.DirectConnection));
                    }
                    // OriginalFile comes from the reply, not from filePath.
                    return new DistributionSet(distributionSet.OriginalFile, distributionList);
                }
                return null;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new DistributionServiceException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                WaitReady(ex);
                return GetDistributionSet(machineId, specialFolderId, filePath);
            }
        }

        private static string GetSpecialFolderName(SpecialFolderId specialFolderId)
        {
            string specialFolderName;
            // Only the five listed ids are accepted; any other value, including an undefined
            // integer cast to the enum, throws.
            switch(specialFolderId)
            {
                case SpecialFolderId.ProgramFiles:
                case SpecialFolderId.AliasFiles:
                case SpecialFolderId.ColorChangeFiles:
                case SpecialFolderId.BrushFiles:
                case SpecialFolderId.IndexFiles:
                    specialFolderName = _specialFolderName[(int)specialFolderId];
                    break;
                default:
                    throw new DistributionServiceException("This folder id is not supported by distribution service");
            }
            return specialFolderName;
        }
        #endregion
    }
}
