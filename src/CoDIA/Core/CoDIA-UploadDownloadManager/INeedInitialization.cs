/*
 * Declares a paired setup and teardown contract that actions can opt into.
 */
namespace ZenbeFen.DeviceDriver.UploadDownload
{
    interface INeedInitialization
    {
        void DoInitAction();

        void DoUninitAction();
    }
}
