/*
 * Keys for per-user values read through AIFOManager.GetAttribute; the IE browser reads Address,
 * Username and Password.
 */
namespace EvnoVel
{
    public enum UserKey
    {
        Address,
        Password,
        Username,
        UsesSSO,
        Version,
        addressToUse,
        curVersion,
        blnAcctOwnPolicy,
        blnNotesEnabled,
        blnProjectEnabled,
        blnSDModuleEnabled,
        blnTechSchedEnabled,
        blnToDoEnabled,
        minVersion
    }
}
