/*
 * Checks that the plug-in's icon bitmap and its tree-node image are compiled into the SyvaNex
 * assembly.
 */
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Resources;
using Xunit;

namespace SyvaNex.Tests
{
    public class ResourceTests
    {
        // SyvaNexDefinition's static constructor reads both when the Smart Client loads the plug-in.
        [Fact]
        public void The_plugin_icon_and_tree_node_image_are_built_in()
        {
            Assert.IsType<Bitmap>(SyvaNex.Properties.Resources.Server);

            var assembly = typeof(SyvaNexDefinition).Assembly;
            // WPF keeps its resources in the assembly's g.resources stream with lower-cased keys,
            // so the key is matched in lower case.
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("SyvaNex.g.resources")))
                Assert.Contains("resources/dummyitem.png", reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
        }
    }
}
