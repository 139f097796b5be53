using System.Windows.Forms;

namespace SolsaBex
{
    public partial class Form1 : Form
    {
        public delegate void CallBack(string s, byte[] ba);
    }
}
