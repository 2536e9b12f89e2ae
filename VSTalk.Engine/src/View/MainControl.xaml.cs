/*
 * Code-behind that only loads the control's markup when it is constructed.
 */
namespace VSTalk.Engine.View
{
    public partial class MainControl
    {
        public MainControl()
        {
            InitializeComponent();
        }
    }
}
