/*
 * Save is enabled once Name and Server are non-empty. It appends a room with a fresh id to the
 * client's Rooms and raises Saved. Cancel only raises Rejected.
 */
using System;
using VSTalk.Engine.Utils;
using VSTalk.Model;

namespace VSTalk.Engine.ViewModel.Editors.RoomEditor
{
    /// <summary>
    /// Adds a room to the account.
    /// </summary>
    public class RoomEditorViewModel
    {
        private readonly Client _client;

        public RoomEditorViewModel(Client client)
        {
            _client = client;
            Save = new RelayCommand(SaveExecuted, () => !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Server));
            Cancel = new RelayCommand(() => Rejected());
        }

        public string Name { get; set; }
        public string Server { get; set; }
        public string Nickname { get; set; }
        public RelayCommand Save { get; private set; }
        public RelayCommand Cancel { get; private set; }
        public event Action Saved = delegate { };
        public event Action Rejected = delegate { };

        private void SaveExecuted()
        {
            // Nickname may be null or empty. Nothing here checks for an existing room with the
            // same name and server, so a repeat save adds another room with its own id.
            _client.Rooms.Add(new Room {Id = Guid.NewGuid(), Name = Name, Server = Server, Nickname = Nickname});
            Saved();
        }
    }
}
