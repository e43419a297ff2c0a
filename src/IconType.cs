/*
 * Icon kinds passed with messages, as in Utils.ShowMessage calls with Icon_Info.
 */
namespace EvnoVel
{
    public enum IconType
    {
        Icon_Info,
        Icon_Error,
        Icon_Warning
    }
}
