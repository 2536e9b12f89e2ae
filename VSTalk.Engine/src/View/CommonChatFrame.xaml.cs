/*
 * Code-behind of a XAML view that loads its markup in the constructor.
 */
namespace VSTalk.Engine.View
{
    public partial class CommonChatFrame
    {
        public CommonChatFrame()
        {
            InitializeComponent();
        }
    }
}
