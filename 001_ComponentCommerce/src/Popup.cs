/*
 * Marker base type for popups, which keep the Panel show and hide behaviour unchanged.
 */
namespace Component_Commerce
{
    public abstract class Popup : Panel
    {
    }
}
