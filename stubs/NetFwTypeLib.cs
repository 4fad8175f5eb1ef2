/*
 * Stand-in for the Windows firewall type library (NetFwTypeLib interop), which exists only on
 * Windows. It holds just the member NorlaTor uses, with the values of the Windows SDK: the rule
 * direction enum that CSLogger's direction enum takes its values from.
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
