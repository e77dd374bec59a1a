/*
 * Creates a new browser for a window opened from a parent browser.
 */
namespace ZenFulcrum.EmbeddedBrowser
{
    public interface INewWindowHandler
    {
        Browser CreateBrowser(Browser parent);
    }
}
