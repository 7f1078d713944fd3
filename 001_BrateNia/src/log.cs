/*
 * Declares an empty class log holding only a parameterless constructor.
 */
using System.Windows.Forms;

namespace BrateNia {
    public class log {
        public log() {
        }
    }
}
