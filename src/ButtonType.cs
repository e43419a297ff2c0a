/*
 * Enumerates two button pairings a prompt can offer: yes/no or ok/cancel.
 */
namespace EvnoVel
{
    public enum ButtonType
    {
        Button_Yes_No,
        Button_Ok_Cancel
    }
}
