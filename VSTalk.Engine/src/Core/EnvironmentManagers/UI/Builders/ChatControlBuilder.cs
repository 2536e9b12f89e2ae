/*
 * Supplies the chat frame control bound to its view model. On first use it creates and starts one
 * ChatFrameViewModel and one CommonChatFrame. Every later call returns that same control and view
 * model.
 */
using System;
using System.Windows.Controls;
using VSTalk.Engine.View;
using VSTalk.Engine.ViewModel.Messenger;

namespace VSTalk.Engine.Core.EnvironmentManagers.UI.Builders
{
    public class ChatControlBuilder : IControlBuilder
    {
        private ChatFrameViewModel _context;
        private CommonChatFrame _control;

        /// <summary>
        /// ControlType and ContextType report the exact types that Create produces.
        /// </summary>
        public Type ControlType
        {
            get
            {
                return typeof (CommonChatFrame);
            }
        }

        public Type ContextType
        {
            get
            {
                return typeof (ChatFrameViewModel);
            }
        }
        public UserControl Create()
        {
            if (_context == null)
            {
                _context = new ChatFrameViewModel();
                // StartListen runs only once, when the view model is first created.
                _context.StartListen();
            }
            if (_control == null)
            {
                _control = new CommonChatFrame();
            }
            // If the control's DataContext was changed elsewhere, it is bound back to this
            // builder's view model before being returned.
            if (_control.DataContext == _context)
            {
                return _control;
            }
            _control.DataContext = _context;
            return _control;
        }
    }
}
