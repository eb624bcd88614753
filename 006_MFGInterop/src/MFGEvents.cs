/*
 * Notification contract with hooks for upload start and upload end.
 */
namespace MFGInterop
{
    interface MFGEvents
    {
        void OnUploadStared();
        void OnUploadEnded();
    }
}
