using System;
using System.Windows.Forms;

namespace BrateNia {
    /// <summary>
    /// Extende classe Control para que em thread diferente possa altear seus status
    /// </summary>
    public static class ThreadHelper {

        /// <summary>
        /// Extende classe Control para que em thread diferente possa altear seus status
        /// </summary>
        /// <param name="control">Controle a ser alterado</param>
        /// <param name="action">Ação a ser executada no controle</param>
        public static void InvokeIfRequired(this Control control, Action action) {
            // Invoke blocks the calling thread until the action has run on the control's thread,
            // and on that thread the action runs at once.
            if (control.InvokeRequired) {
                control.Invoke(action);
            } else {
                action();
            }
        }
    }
}
