// Stand-in for the COM API of the host 3D globe application (namespace TerraExplorerX), which can't be
// had and is not rebuilt. It is a plain in-process host: one state per process (TerraExplorer.Current),
// safe for calls from several threads, whose project tree lives in memory and is filled through
// CreateFeatureLayer and CreateMeshLayer. It is not licensed as Pro and can't convert to o3DML until a
// test's own call sets IsPro or CanConvertToO3DML. Its o3DML conversion copies the .3dml's content into
// the .o3dml without re-encoding it.
using System.Collections.Generic;
using System.IO;

namespace TerraExplorerX
{
    public enum LayerGeometryType { Point, Polyline, Polygon }

    public interface ITreeItem
    {
        string ID { get; }
        string Name { get; }
        string ParentGroupID { get; }
    }

    public interface IFeatureLayer66
    {
        ITreeItem TreeItem { get; }
        string DataSourceInfo { get; }
        LayerGeometryType GeometryType { get; }
        bool ShowAsModels { get; }
        bool GroundObject { get; set; }
    }

    public interface IMeshLayer
    {
        ITreeItem TreeItem { get; }
        string Path { get; }
    }

    public class TerraExplorer
    {
        public static readonly TerraExplorer Current = new TerraExplorer();

        private readonly List<Item> items = new List<Item>();
        private int lastID;

        public bool IsPro { get; set; }
        public bool CanConvertToO3DML { get; set; }
        public string CoordinateSystem { get; set; } = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";

        public object[] Items
        {
            get { lock (items) return items.ToArray(); }
        }

        public IFeatureLayer66 CreateFeatureLayer(string name, string connectionString, LayerGeometryType geometryType, bool showAsModels, bool groundObject, string parentGroupID = "")
        {
            return Add(new FeatureLayer { Name = name, ParentGroupID = parentGroupID, DataSourceInfo = connectionString, GeometryType = geometryType, ShowAsModels = showAsModels, GroundObject = groundObject }, -1);
        }

        public IMeshLayer CreateMeshLayer(string path, string parentGroupID, int index = -1)
        {
            return Add(new MeshLayer { Name = System.IO.Path.GetFileNameWithoutExtension(path), ParentGroupID = parentGroupID, Path = path }, index);
        }

        public int IndexOf(string id)
        {
            lock (items) return items.FindIndex(item => item.ID == id);
        }

        public bool DeleteItem(string id)
        {
            lock (items) return items.RemoveAll(item => item.ID == id) > 0;
        }

        public bool ConvertToO3DML(string source, string target)
        {
            if (!File.Exists(source)) return false;
            File.Copy(source, target, true);
            return true;
        }

        private T Add<T>(T item, int index) where T : Item
        {
            lock (items)
            {
                item.ID = (++lastID).ToString();
                items.Insert(index < 0 ? items.Count : index, item);
            }
            return item;
        }

        private abstract class Item : ITreeItem
        {
            public string ID { get; set; }
            public string Name { get; set; }
            public string ParentGroupID { get; set; }
            public ITreeItem TreeItem => this;
        }

        private class FeatureLayer : Item, IFeatureLayer66
        {
            public string DataSourceInfo { get; set; }
            public LayerGeometryType GeometryType { get; set; }
            public bool ShowAsModels { get; set; }
            public bool GroundObject { get; set; }
        }

        private class MeshLayer : Item, IMeshLayer
        {
            public string Path { get; set; }
        }
    }
}
