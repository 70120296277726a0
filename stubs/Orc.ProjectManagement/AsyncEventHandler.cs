// Stand-in for the asynchronous event handler type of Orc.ProjectManagement's events (the
// package is not served): each handler returns a task that the project manager awaits.
using System;
using System.Threading.Tasks;

namespace Orc.ProjectManagement
{
    public delegate Task AsyncEventHandler<in TEventArgs>(object sender, TEventArgs e)
        where TEventArgs : EventArgs;
}
