/*
 * Checks whether the Windows firewall holds the inbound rules the installers add for the
 * recovery manager and its auto-mount service (rule names in EVLATRORegistry). The firewall
 * policy is the COM object of ProgID "HNetCfg.FwPolicy2", read late-bound (dynamic) so no interop
 * types are needed; where it does not exist (no Windows firewall) or cannot be read, a check
 * answers false.
 */
using System;

namespace NorlaTor
{
    public static class EvlatroFirewall
    {
        private const string m_strFirewallPolicyProgID = @"HNetCfg.FwPolicy2";

        public static bool IsFireWallRuleSet_StoreVirtualRecoveryManager()
        {
            return IsFireWallRuleSet(EVLATRORegistry.m_strFirewallRuleName_RecoveryManager);
        }

        public static bool IsFireWallRuleSet_StoreVirtualAutoMountService()
        {
            return IsFireWallRuleSet(EVLATRORegistry.m_strFirwallRuleName_AutoMountService);
        }

        /// <summary>
        /// True when a rule of that name exists and is enabled. Rules.Item throws for an unknown
        /// name, which ends in the catch as false.
        /// </summary>
        private static bool IsFireWallRuleSet(string strRuleName)
        {
            try
            {
                Type tPolicy = Type.GetTypeFromProgID(m_strFirewallPolicyProgID);
                if (tPolicy != null)
                {
                    dynamic pPolicy = Activator.CreateInstance(tPolicy);
                    return (bool)pPolicy.Rules.Item(strRuleName).Enabled;
                }
            }
            catch (System.Exception) { }
            return false;
        }
    }
}
