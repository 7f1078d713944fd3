/*
 * Hides or shows the process's console window through the Win32 GetConsoleWindow and ShowWindow
 * calls. The word used to invoke the command chooses the mode.
 */
using System;
using System.Runtime.InteropServices;

using renlatra.IO;

namespace renlatra.Command
{
    class HideCommand : BaseCommand
    {
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        /// <summary>
        /// These are the standard ShowWindow nCmdShow values for hiding and for showing a window.
        /// </summary>
        const Int32 SW_HIDE = 0;
        const Int32 SW_SHOW = 5;

        private Int32 Mode;

        public HideCommand() : base("Hide")
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);

            // args[0] is the command word itself. "show" in any case shows the window, and every
            // other key, including "hide", hides it.
            if (args[0].ToLower() == "show")
            {
                Mode = SW_SHOW;
            }
            else
            {
                Mode = SW_HIDE;
            }
        }

        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            var wnd = GetConsoleWindow();
            // The return value of ShowWindow is not checked.
            ShowWindow(wnd, Mode);

            return new CommandResponseOutput(this);
        }
    }

    class HideCommandFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new HideCommand();
        }

        public override string[] GetCommandKeys()
        {
            return new string[]
            {
                "hide",
                "show"
            };
        }
    }    
}
