/*
 * Stand-in for the Windows firewall type library (NetFwTypeLib interop), which exists only on
 * Windows. It holds just the members NorlaTor uses, with the values of the Windows SDK: the rule
 * direction enum and the policy, rule-collection and rule interfaces that EvlatroFirewall reads.
 * They are plain interfaces, so no object here implements them: the firewall policy object
 * (ProgID HNetCfg.FwPolicy2) exists only on Windows.
 */
namespace NetFwTypeLib
{
    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3
    }

    public interface INetFwRule
    {
        bool Enabled { get; }
    }

    public interface INetFwRules
    {
        // Throws for a name that no rule has.
        INetFwRule Item(string name);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }
}
