/*
 * Names five item kinds: contact, to-do, service call, appointment and calendar.
 */
namespace EvnoVel
{
    public enum ItemType
    {
        Contact,
        ToDo,
        ServiceCall,
        Appointment,
        Calendar
    }
}
