/*
 * Computes, for one machine and one special folder type, the ordered set of machines that a file
 * should be distributed to. Each request reloads the distribution rules XML from a path built once
 * from settings, keeps the rules whose Scope matches, and walks their copy and mirror pairs
 * outward from the requesting machine. FindRules and AddDistribution share one list across all
 * rules, and reaching any machine twice aborts the whole request. Exclude patterns from the rules
 * that matched can cancel the result for a file path. Every error reaches the client as a
 * FaultException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using DRAVEVIO.Robotics.Paint.Logging;
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using Dravevio.Robotics.Paint.Io.FileServicesProcess.Properties;

namespace Dravevio.Robotics.Paint.Io.FileServicesProcess.Services
{
    public class DistributionServiceService : IDistributionServiceService
    {
        /// <summary>
        /// Only the path is fixed at construction. The file itself is read on every
        /// GetDistributionSet call, so edits to it apply to the next request.
        /// </summary>
        private string _distributionPath;
        

        public DistributionServiceService()
        {
            _distributionPath = Path.Combine(Settings.Default.PlantStructurePath, Settings.Default.DistributionRulesFilename);
        }

        public DistributionSet GetDistributionSet(string machineId, string specialfolderName, string filePath)
        {
            Log.Msg(Log.Severity.Debug, "DistributionServiceService", "GetDistributionSet");
            try
            {
                // Load returns null both when the file is missing and when it cannot be read.
                // Either case ends in the "not found or contains no rules" log and a null result.
                DistributionRules distributionRules = Load();
                if (distributionRules != null && distributionRules.RuleList != null && distributionRules.RuleList.Count > 0)
                {
                    // Every rule needs a non-null Scope because Equals is called on it. The match
                    // is an exact, case-sensitive comparison with the special folder name.
                    List<Rule> rules = distributionRules.RuleList.FindAll(x => x.Scope.Equals(specialfolderName));
                    if (rules != null && rules.Count > 0)
                    {
                        // Holds the list size after the previous rule, so growth past it shows
                        // that the current rule reached the machine.
                        int distributionListCount = 0;
                        DistributionSet distributionSet = new DistributionSet(filePath);
                        foreach (Rule rule in rules)
                        {
                            // Starting from Deactivate makes first-level partners Copy for copy
                            // pairs and Mirror for mirror pairs, all marked as direct connections.
                            // Every rule appends to the same list.
                            FindRules(machineId, DistributionAction.Deactivate, rule, distributionSet.DistributionList, true);
                            if (distributionSet.DistributionList.Count > distributionListCount)
                            {
                                // Only rules that added at least one machine contribute their
                                // exclude patterns.
                                foreach (string exclude in rule.Excludes.Exclude)
                                {
                                    distributionSet.ExcludeList.Add(exclude);
                                }
                                // Counts the whole list, including machines added by earlier
                                // rules, against this rule's pair count. Example: pairs A-B, B-C
                                // and D-E started from A reach B and C, and 2 is less than 3, so
                                // the warning is logged.
                                if (distributionSet.DistributionList.Count < rule.CopyActionList.Count + rule.MirrorActionList.Count)
                                {
                                    Log.Msg(Log.Severity.Warnning, "DistributionServiceService", string.Format("GetDistributionSet - Not all machine ids in rule '{0}' have a relationship to each other.", rule.Name));
                                }
                            }                            
                            distributionListCount = distributionSet.DistributionList.Count;
                        }
                        // After the loop this equals the final list size, so a value of zero means
                        // no rule reached the machine.
                        if (distributionListCount > 0)
                        {
                            // An empty filePath skips exclude matching, so in that case the set is
                            // returned whenever some rule reached the machine.
                            if (filePath.Length == 0 || !MatchExcludeList(distributionSet.ExcludeList, filePath))
                            {
                                // The requesting machine is placed first with Deactivate and a
                                // direct connection, ahead of every machine the rules found.
                                distributionSet.DistributionList.Insert(0, new Distribution(machineId, DistributionAction.Deactivate, true));
                                return distributionSet;
                            }
                            else
                            {
                                Log.Msg(Log.Severity.Debug, "DistributionServiceService", string.Format("GetDistributionSet - Filepath '{0}' excluded.", filePath));
                            }
                        }
                        else
                        {
                            Log.Msg(Log.Severity.Info, "DistributionServiceService", string.Format("GetDistributionSet - Machine id '{0}' not found in any rule.", machineId));
                        }
                    }
                    else
                    {
                        Log.Msg(Log.Severity.Info, "DistributionServiceService", string.Format("GetDistributionSet - No rules found for special folder type '{0}'.", specialfolderName));
                    }
                }
                else
                {
                    Log.Msg(Log.Severity.Info, "DistributionServiceService", string.Format("GetDistributionSet - Distrubution rules file '{0}' not found or contains no rules.", _distributionPath));
                }
                // A null result covers four cases: no rules file, no rule for the scope, machine
                // not in any rule, and an excluded path. Only the log tells them apart.
                return null;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                // This includes the duplicate-machine exception from AddDistribution. The client
                // receives only the message text.
                throw new FaultException(ex.Message);
            }
        }

        /// <summary>
        /// Searches the rule's pairs as an undirected graph. Pairs touching the current machine add
        /// the partner. Untouched pairs go into updatedRule, which is searched again from each
        /// partner found, so the recursion stops once no pairs or no new machines remain. Only the
        /// first level is recorded as a direct connection.
        /// </summary>
        private static void FindRules(string currentMachineId, DistributionAction currentAction, Rule rule, List<Distribution> distributionList, bool directConnection)
        {
            Rule updatedRule = new Rule();
            List<Distribution> foundDistributions = new List<Distribution>();

            // Copy pairs pass the mode along: a machine reached as Mirror hands Mirror to its copy
            // partners, and any other action hands them Copy.
            DistributionAction action = currentAction == DistributionAction.Mirror ? DistributionAction.Mirror : DistributionAction.Copy;
            foreach (CopyAction copyAction in rule.CopyActionList)
            {
                // Only indices 0 and 1 of PartOf are read, so each pair needs at least two
                // entries. Either end can match.
                if (copyAction.PartOf[0].Equals(currentMachineId))
                {
                    AddDistribution(copyAction.PartOf[1], action, distributionList, foundDistributions, directConnection);
                }
                else if (copyAction.PartOf[1].Equals(currentMachineId))
                {
                    AddDistribution(copyAction.PartOf[0], action, distributionList, foundDistributions, directConnection);
                }
                else
                {
                    updatedRule.CopyActionList.Add(copyAction);
                }                
            }

            // Mirror pairs flip the mode. Example: from A (Deactivate), mirror A-B gives B Mirror,
            // then mirror B-C gives C Copy, while copy B-D gives D Mirror.
            action = currentAction == DistributionAction.Mirror ? DistributionAction.Copy : DistributionAction.Mirror;
            foreach (MirrorAction mirrorAction in rule.MirrorActionList)
            {
                if (mirrorAction.PartOf[0].Equals(currentMachineId))
                {
                    AddDistribution(mirrorAction.PartOf[1], action, distributionList, foundDistributions, directConnection);
                }
                else if (mirrorAction.PartOf[1].Equals(currentMachineId))
                {
                    AddDistribution(mirrorAction.PartOf[0], action, distributionList, foundDistributions, directConnection);
                }
                else
                {
                    updatedRule.MirrorActionList.Add(mirrorAction);
                }                
            }
            if (foundDistributions.Count > 0)
            {
                if (updatedRule.CopyActionList.Count > 0 || updatedRule.MirrorActionList.Count > 0)
                {
                    foreach (Distribution distribution in foundDistributions)
                    {
                        // Every found machine searches the same reduced rule. If two machines
                        // found at one level both pair with D, D is added twice, and
                        // AddDistribution throws for that loop.
                        FindRules(distribution.MachineId, distribution.Action, updatedRule, distributionList, false);
                    }
                }                
            }            
        }

        private static void AddDistribution(string machineId, DistributionAction action, List<Distribution> distributionList, List<Distribution> foundDistributions, bool directConnection)
        {
            // The list is shared across all rules and recursion levels, and ids are compared
            // case-sensitively. Any second arrival at a machine throws and ends the whole request.
            if (distributionList.Exists(x => x.MachineId.Equals(machineId)))
            {
                throw new Exception(string.Format("Trying to add the machine id '{0}' that already exists in the distribution set. The same machine id is involved in a loop in the same rule or used in more than one rule.", machineId));
            }
            Distribution distribution = new Distribution(machineId, action, directConnection);
            distributionList.Add(distribution);
            foundDistributions.Add(distribution);
        }

        private static bool MatchExcludeList(List<string> excludeList, string filename)
        {
            // Returns true at the first pattern StrictMatchPattern accepts for the path. An empty
            // list never matches.
            foreach (string exclude in excludeList)
            {
                if (PatternMatcher.StrictMatchPattern(exclude, filename))
                {
                    return true;
                }
            }
            return false;
        }

        private DistributionRules Load()
        {
            DistributionRules distributionRules = null;
            try
            {
                // A missing file returns null without logging. A read or parse error is logged and
                // also yields null, so Load itself does not throw.
                if (File.Exists(_distributionPath))
                {                 
                    distributionRules = new GenericXmlSerializer<DistributionRules>().Load(_distributionPath);  
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return distributionRules;
        }
    }
}
