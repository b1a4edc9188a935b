// Stand-in for the Smart Client's SDK: items of the host's configuration and its workspaces.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform
{
    /// <summary>
    /// Unlike the SDK's FQID, this one holds no ids, so the items dictionary matches an item only
    /// by the same instance it was added with.
    /// </summary>
    public class FQID
    {
    }

    public class Item
    {
        public FQID FQID { get; set; }
        public string Name { get; set; }
    }

    public class Configuration
    {
        private readonly Dictionary<FQID, Item> _items = new Dictionary<FQID, Item>();

        public static Configuration Instance { get; } = new Configuration();

        public void Add(Item item)
        {
            lock (_items)
                _items[item.FQID] = item;
        }

        public Item GetItem(FQID fqid)
        {
            lock (_items)
                return _items.TryGetValue(fqid, out Item item) ? item : null;
        }
    }

    public enum WorkSpaceState
    {
        Normal
    }

    public static class ClientControl
    {
        public static readonly Guid PlaybackBuildInWorkSpaceId = new Guid("00000000-0000-0000-0000-0000000000a1");
    }
}
