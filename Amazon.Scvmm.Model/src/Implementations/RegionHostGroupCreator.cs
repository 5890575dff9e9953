/*
 * Creates VMM host groups for every AWS region and reports the outcome as RegionsCreated(bool).
 * CreateHostGroupsForRegions builds a PowerShell hashtable literal of region display names and
 * inserts it into a resource script. It subscribes OnScriptRun and then runs the script through
 * the shared IPowerShellContext. OnScriptRun unsubscribes and removes each returned name from
 * _regionsList. It then logs the leftovers and raises true when there are no errors and the
 * results are non-null. _regionsList links the two steps and is rebuilt on each call.
 */
namespace Amazon.Scvmm.Model.Implementations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Model.Interfaces;
    using Properties;
    using Tools.Utilities.Logging;

    public class RegionHostGroupCreator : IRegionHostGroupCreator
    {
        private IPowerShellContext _powerShellContext;

        private ILogger _log;

        private IAwsRegions _awsRegions;

        private IAddInSettings _addinSettings;

        /// <summary>
        /// Display names sent in the current run; names reported back by the script are removed,
        /// and whatever remains is logged as unaffected.
        /// </summary>
        private List<string> _regionsList;

        public event EventHandler<bool> RegionsCreated;

        public RegionHostGroupCreator(
            ILogger log,
            IAwsRegions awsRegions,
            IPowerShellContext powerShellContext,
            IAddInSettings addinSettings)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (awsRegions == null)
            {
                throw new ArgumentNullException("awsRegions");
            }

            if (powerShellContext == null)
            {
                throw new ArgumentNullException("powerShellContext");
            }

            if (addinSettings == null)
            {
                throw new ArgumentNullException("addinSettings");
            }

            _log = log;
            _awsRegions = awsRegions;
            _powerShellContext = powerShellContext;
            _addinSettings = addinSettings;
        }

        private void OnScriptRun(object sender, EventArgs e)
        {
            // Unsubscribing first makes the handler run once per CreateHostGroupsForRegions call,
            // even though the shared context raises ScriptRun for every script it runs.
            _powerShellContext.ScriptRun -= OnScriptRun;
            bool scriptResult;
            if (_powerShellContext.Errors == null && _powerShellContext.Results != null)
            {
                foreach (var result in _powerShellContext.Results)
                {
                    // The first character of each result line is dropped and the rest trimmed
                    // before matching, e.g. "*US East " becomes "US East".
                    _regionsList.Remove(result.Substring(1).Trim());
                }

                if (_regionsList.Count > 0)
                {
                    foreach (var failed in _regionsList)
                    {
                        _log.WarnFormat("Region '{0}' was not affected by host group creation.", failed);
                    }
                }

                // Success only requires a clean script run; regions left in _regionsList produce
                // warnings but do not change the result to false.
                scriptResult = true;
            }
            else
            {
                scriptResult = false;
            }

            RaiseEvent(scriptResult);
        }

        private void RaiseEvent(bool scriptResult)
        {
            var regionEvent = RegionsCreated;
            if (regionEvent != null)
            {
                regionEvent(this, scriptResult);
            }
        }

        public void CreateHostGroupsForRegions()
        {
            // build the regions hashtable out
            var regionTable = new StringBuilder();
            regionTable.Append("@{");
            _regionsList = new List<string>();
            var awsRegionTask = _awsRegions.GetAllAwsRegionsAsync();
            // Blocks on the region lookup; an exception here occurs outside the try block and
            // before subscription, so it reaches the caller and no RegionsCreated event is raised.
            awsRegionTask.Wait();
            foreach (RegionEndpoint region in awsRegionTask.Result)
            {
                // For two regions A and B the table becomes "@{'A'=$null; 'B'=$null; }".
                regionTable.AppendFormat("'{0}'=$null; ", region.DisplayName);
                _regionsList.Add(region.DisplayName);
            }
            regionTable.Append("}");

            var strScript = string.Format(Resources.HostGroupScript, regionTable.ToString());
            // Subscribing before RunScript ensures a callback raised during the call is not
            // missed.
            _powerShellContext.ScriptRun += OnScriptRun;
            try
            {
                _powerShellContext.RunScript(strScript);
            }
            catch (Exception ex)
            {
                _log.Error("Error running powershell script", ex);
                // Undoes the subscription so a later run's ScriptRun cannot reach this handler,
                // then reports failure directly.
                _powerShellContext.ScriptRun -= OnScriptRun;
                this.RaiseEvent(false);
            }
        }

        private RegionEndpoint GetEndpoint()
        {
            // Falls back to USEast1 when no default region is configured or when the lookup by
            // system name yields a display name of "Unknown".
            var awsRegion = RegionEndpoint.USEast1;
            string awsRegionSystemName = _addinSettings.DefaultRegionSystemName;
            if (!string.IsNullOrEmpty(awsRegionSystemName))
            {
                var setRegion = RegionEndpoint.GetBySystemName(awsRegionSystemName);
                if (setRegion.DisplayName != "Unknown")
                {
                    awsRegion = setRegion;
                }
            }

            return awsRegion;
        }
    }
}
