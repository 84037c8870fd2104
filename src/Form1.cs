/*
 * Small window whose constructor builds one label saying the document is being signed, please
 * wait.
 */
namespace FirmarPDFShell
{
    using System.Windows.Forms;

    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
