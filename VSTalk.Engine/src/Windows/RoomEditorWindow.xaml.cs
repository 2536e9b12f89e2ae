/*
 * Code-behind that only loads the room editor window's markup.
 */
namespace VSTalk.Engine.Windows
{
    public partial class RoomEditorWindow
    {
        public RoomEditorWindow()
        {
            InitializeComponent();
        }
    }
}
