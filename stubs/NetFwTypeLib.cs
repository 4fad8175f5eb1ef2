/*
 * Stand-in for the Windows firewall type library (NetFwTypeLib interop), which exists only on
 * Windows. It holds just the members NorlaTor uses, with the values of the Windows SDK.
 */
namespace NetFwTypeLib
{
    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3
    }
}
