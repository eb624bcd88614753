/*
 * Wraps an upload or update request in its matching command-support object and runs it
 * immediately; nothing is kept between calls.
 */
namespace MFGInterop
{
    public class CommandSupportMgr
    {
        public static void Execute(UploadRequestData data)
        {
            UploadCommandSupport cmd = new UploadCommandSupport(data);
            cmd.Execute();
        }

        public static void Execute(UpdateRequestData data)
        {
            UpdateCommandSupport cmd = new UpdateCommandSupport(data);
            cmd.Execute();
        }
    }
}
