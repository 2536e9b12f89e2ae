/*
 * Code-behind that only loads the contact editor window's markup.
 */
namespace VSTalk.Engine.Windows
{
    public partial class ContactEditorWindow
    {
        public ContactEditorWindow()
        {
            InitializeComponent();
        }
    }
}
