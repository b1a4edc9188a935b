/*
 * Plugin definition through which the video platform discovers this plugin. It supplies identity,
 * name, version and icons, and registers the side panel, the settings panel and the background
 * plugin when running inside the Smart Client. A static constructor loads the icon images once,
 * converting an embedded PNG into both a WPF icon source and a GDI+ image. Init fills the plugin
 * lists, the platform reads them through the overridden properties, and Close empties them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using SyvaNex.Background;
using SyvaNex.Client;
using System.Windows.Media.Imaging;
using VideoOS.Platform.UI.Controls;
using System.Windows.Media;
using System.Windows;
using VideoOS.Platform.UI;

using Bitmap = System.Drawing.Bitmap;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using VideoOS.Platform.Messaging;

namespace SyvaNex
{
    public class SyvaNexDefinition : PluginDefinition
    {
        // Common definitions
        private static readonly Image _treeNodeImage;
        /// <summary>
        /// WPF icon source for the plugin; it uses the same embedded PNG as the tree node image.
        /// </summary>
        private static readonly VideoOSIconSourceBase _pluginIcon;

        // Component Plugin & Node
        private List<BackgroundPlugin> _backgroundPlugins = new List<BackgroundPlugin>();

        /// <summary>
        /// Returned by Id as the plugin's identity. The other Guids below identify its panels, its
        /// kind and its background plugin; SyvaNexSettingsPanelPlugin.Id returns
        /// SyvaNexSettingsPanel.
        /// </summary>
        internal static Guid SyvaNexPluginId = new Guid("e705b9f4-9c01-4dd3-be9c-f964f4cb3e49");
        internal static Guid SyvaNexKind = new Guid("c4c3415a-8a3f-4ebd-b4e6-145a5cba9e5c");
        private static readonly Image _topTreeNodeImage;
        internal static Guid SyvaNexSidePanel = new Guid("f8ef12d5-577b-42cf-83b2-69ddf2460d07");
        internal static Guid SyvaNexSettingsPanel = new Guid("6417248f-e7cc-4b6d-9e3c-4d7ff1455088");
        internal static Guid SyvaNexBackgroundPlugin = new Guid("76b59e3a-8a97-4590-bd11-dc2282b71b0d");

        /// <summary>
        /// Pack URI of the embedded DummyItem.png, built in the static constructor from this
        /// assembly's name.
        /// </summary>
        internal static readonly Uri DummyImagePackUri;

        /// <summary>
        /// Message id that the settings control sends after loading a valid license; it is not
        /// added to _messageIdStrings.
        /// </summary>
        internal static string LicenseChanged = "SyvaNex.LicenseChanged";

        static SyvaNexDefinition()
        {
            // The top-level Icon uses the Server image from the project resources, not the PNG
            // used for tree nodes.
            _topTreeNodeImage = SyvaNex.Properties.Resources.Server;

            // Using the executing assembly's name makes the URI resolve to the resource inside
            // this plugin's own DLL.
            DummyImagePackUri = new Uri($"pack://application:,,,/{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name};component/Resources/DummyItem.png");

            _pluginIcon = new VideoOSIconUriSource { Uri = DummyImagePackUri };
            _treeNodeImage = ResourceToImage(DummyImagePackUri);
        }

        /// <summary>
        /// Converts a WPF image to a System.Drawing image by encoding it as a single PNG frame into
        /// memory and building a Bitmap from that stream.
        /// </summary>
        private static Image ResourceToImage(Uri imageUri)
        {
            var bitmapImage = new BitmapImage(imageUri);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
            Image retval;
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream); stream.Flush();
                retval = new Bitmap(stream);
            }
            return retval;
        }

        internal static VideoOSIconSourceBase PluginIcon
        { get { return _pluginIcon; } }


        internal static Image TreeNodeImage
        { get { return _treeNodeImage; } }

        /// <summary>
        /// Called when the MIP plugin system has been loaded and is ready to be initialized. 
        /// </summary>
        /// 
        public override void Init()
        {
            // Panels and the background plugin are registered only inside the Smart Client; in any
            // other environment all three lists stay empty.
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient)
            {
                _sidePanelPlugins.Add(new SyvaNexSidePanelPlugin());
                _settingsPanelPlugins.Add(new SyvaNexSettingsPanelPlugin());
                _backgroundPlugins.Add(new SyvaNex.Background.SyvaNexBackgroundPlugin());
            }
        }

        /// <summary>
        /// Called when the system is closing down.
        /// </summary>
        public override void Close()
        {
            // Clearing the lists drops the plugin instances, so Init must run again before the
            // properties return any plugins.
            _sidePanelPlugins.Clear();
            _settingsPanelPlugins.Clear();
            _backgroundPlugins.Clear();
        }

        // Called by the system, to be used in wizards etc. 
        public override List<string> PluginDefinedMessageIds
        {
            // Returns an empty list, because nothing is ever added to _messageIdStrings.
            get { return _messageIdStrings; }
        }

        public override Guid Id
        {
            get { return SyvaNexPluginId; }
        }

        public override Guid SharedNodeId
        {
            // Guid.Empty means the plugin declares no shared node.
            get { return Guid.Empty; }
        }

        public override string Name
        {
            get { return "SyvaNex"; }
        }

        public override string Manufacturer
        {
            get { return "Northwind Vision Co"; }
        }

        public override string VersionString
        {
            get { return "2.4.0.4"; }
        }

        public override Image Icon
        {
            get { return _topTreeNodeImage; }
        }

        // Access to plugins defined
        public override Collection<SettingsPanelPlugin> SettingsPanelPlugins
        {
            get { return _settingsPanelPlugins; }
        }

        public override List<SidePanelPlugin> SidePanelPlugins
        {
            get { return _sidePanelPlugins; }
        }

        public override List<BackgroundPlugin> BackgroundPlugins
        {
            get { return _backgroundPlugins; }
        }

        /// <summary>
        /// Field initializers run before any constructor, so these lists exist before Init adds to
        /// them and the properties never return null.
        /// </summary>
        private readonly Collection<SettingsPanelPlugin> _settingsPanelPlugins = new Collection<SettingsPanelPlugin>();
        private readonly List<SidePanelPlugin> _sidePanelPlugins = new List<SidePanelPlugin>();
        private readonly List<string> _messageIdStrings = new List<string>();

        private System.Windows.Forms.UserControl _treeNodeInofUserControl = null;
    }
}
