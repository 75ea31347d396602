/*
 * Contract for any form that can display service help on request.
 */
namespace alvoLin
{
    public interface IServiceHelpForm
    {
        void ShowHelp();
    }
}
