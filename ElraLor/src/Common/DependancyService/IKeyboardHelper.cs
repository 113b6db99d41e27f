/*
 * Platform hook with a single call that hides the on-screen keyboard.
 */
namespace ElraLor.Common.DependancyService
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
