// Stand-in for the Smart Client's SDK: the side panel and settings panel parts of a plug-in.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace VideoOS.Platform.Client
{
    public abstract class SidePanelPlugin
    {
        public abstract void Init();
        public abstract void Close();
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract SidePanelWpfUserControl GenerateWpfUserControl();
        public abstract List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions { get; }
    }

    public class SidePanelPlaceDefinition
    {
        public Guid WorkSpaceId { get; set; }
        public List<WorkSpaceState> WorkSpaceStates { get; set; }
    }

    public class SidePanelWpfUserControl : UserControl
    {
        public virtual void Init()
        {
        }

        public virtual void Close()
        {
        }
    }

    public abstract class SettingsPanelPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Title { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract UserControl GenerateUserControl();
        public abstract void CloseUserControl();
        public abstract bool TrySaveChanges(out string errorMessage);

        // The host keeps a plug-in's settings; this panel has none to load or save.
        public void LoadProperties(bool userSettings)
        {
        }

        public void SaveProperties(bool userSettings)
        {
        }
    }
}
