/*
 * Registers the time-lapse side panel with the Smart Client. It supplies the panel's Id and
 * display name, and it builds a new SyvaNexSidePanelWpfUserControl each time the client asks for
 * the WPF control. Init and Close do nothing.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform.Client;

namespace SyvaNex.Client
{
    public class SyvaNexSidePanelPlugin : SidePanelPlugin
    {
        public override void Init()
        {
            
        }

        public override void Close()
        {
            
        }

        public override VideoOS.Platform.Client.SidePanelWpfUserControl GenerateWpfUserControl()
        {
            return new SyvaNexSidePanelWpfUserControl();
        }

        public override Guid Id
        {
            get { return SyvaNexDefinition.SyvaNexSidePanel; }
        }

        public override string Name
        {
            get { return "GALLENIA Time Lapse"; }
        }
        /// <summary>
        /// Offers the panel only in the built-in playback workspace, and only while that workspace
        /// is in its Normal state.
        /// </summary>
        public override List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions
        {
            get
            {
                return new List<SidePanelPlaceDefinition>
                {
                    new SidePanelPlaceDefinition{WorkSpaceId = VideoOS.Platform.ClientControl.PlaybackBuildInWorkSpaceId, WorkSpaceStates=new List<VideoOS.Platform.WorkSpaceState>{VideoOS.Platform.WorkSpaceState.Normal}}
                };
            }
        }
    }
}
