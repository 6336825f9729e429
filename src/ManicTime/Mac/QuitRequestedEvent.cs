/*
 * Empty class with no members; an instance carries no data, only its type.
 */
namespace ManicTime.Mac {
    public class QuitRequestedEvent {
    }
}
