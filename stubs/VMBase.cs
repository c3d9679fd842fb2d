// Stand-in for the host's view model base class; nothing on it is called.
namespace Progman.WPFAPI.ViewModels
{
    public abstract class VMBase
    {
    }
}
