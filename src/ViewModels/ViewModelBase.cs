/*
 * A ReactiveObject base that adds no members of its own.
 */
using ReactiveUI;

namespace RcmxGui.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
    }
}
