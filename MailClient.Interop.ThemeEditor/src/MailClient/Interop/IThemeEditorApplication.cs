/*
 * Contract for reaching, pinging and activating a running theme-editor instance.
 */
namespace MailClient.Interop
{
    public interface IThemeEditorApplication
    {
        int ProcessId();

        string GetInstanceHash();

        void Activate();

        string Ping();
    }
}
