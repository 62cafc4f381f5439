// Stand-in for Krypton.Toolkit (no registry serves it): its form, a plain WinForms form.
namespace Krypton.Toolkit;

public class KryptonForm : System.Windows.Forms.Form;
