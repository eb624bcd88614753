/*
 * Callback contract a listener implements to be told of a cancel event.
 */
namespace MFGInterop
{
    public interface IProgressCallbacks
    {
        void OnEventCancel();
    }
}
