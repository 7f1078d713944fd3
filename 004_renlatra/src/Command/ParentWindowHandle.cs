/*
 * Takes a window handle given as a decimal number and stores it in the static
 * Certificate.ParentWindowHandle, where the Certificate code can read it.
 */
using System;
using System.Windows;

using renlatra.IO;

namespace renlatra.Command
{
    class ParentWindowHandle : BaseCommand
    {
        public IntPtr WindowHandle { get; private set; }

        public ParentWindowHandle() : base("ParentWindowHandle")
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            var param = new CommandParam(args);
            if (param.Exists)
            {
                // long.Parse accepts full 64-bit handle values. Without an argument the handle
                // stays IntPtr.Zero, and Execute still assigns it, resetting any earlier value.
                WindowHandle = new IntPtr(long.Parse(param.Values[0]));
            }
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {            
            Certificate.ParentWindowHandle = WindowHandle;

            return new CommandResponseOutput(this);
        }
    }

    class ParentWindowHandleFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new ParentWindowHandle();
        }

        public override string[] GetCommandKeys()
        {
            return new string[]
            {
                "parent-hwnd",
                "parenthwnd",
                "parent-window-handle"
            };
        }
    }
}
