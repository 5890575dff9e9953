// Example host for the EC2 add-in: does the SCVMM console's part with the SDK stand-in, nothing more.
using System;
using System.Collections.Generic;
using System.Windows;
using Amazon.Scvmm.AddIn.AddIn;
using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns;
using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.ContextTypes;
using Microsoft.SystemCenter.VirtualMachineManager.UIAddIns.PowerShell;

namespace Ec2AddInHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            var context = new PowerShellContext();
            var user = new UserDetails(Environment.UserName);

            // The action runs once, with an empty list of context objects, before the view is
            // built. The action and the view share the same PowerShell context and user details.
            var action = new AwsAction { PowerShellContext = context, UserDetails = user };
            action.PerformAction(new List<ContextObject>());

            var view = new Ec2ViewAddIn { PowerShellContext = context, UserDetails = user };
            // Run shows this window and blocks until the application shuts down, by default when
            // its last window closes.
            var window = new Window { Title = "Amazon EC2", Width = 1100, Height = 750, Content = view.CreateViewControl() };
            application.Run(window);
        }
    }
}
