using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TerraExplorerX;

namespace ThreeDMLTool
{
    /// <summary>
    /// The tool's adapter to the running host application: every call to the host goes through it.
    /// </summary>
    public class TEAdapter
    {
        private readonly TerraExplorer host = TerraExplorer.Current;

        // the coordinate system (WKT) of the host's terrain
        public string MptProjection
        {
            get { return host.CoordinateSystem; }
        }

        public bool IsPro()
        {
            return host.IsPro;
        }

        public bool CanConvertToO3DML()
        {
            return host.CanConvertToO3DML;
        }

        // the feature layers that a 3DML can be built from: point layers shown as 3D models
        public IEnumerable<IFeatureLayer66> GetCompatibleLayers()
        {
            return host.Items.OfType<IFeatureLayer66>()
                .Where(layer => layer.GeometryType == LayerGeometryType.Point && layer.ShowAsModels);
        }

        // the data file named by the layer's connection string, such as "FileName=...;..."
        public string GetFeatureLayerPath(IFeatureLayer66 layer)
        {
            foreach (var part in layer.DataSourceInfo.Split(';'))
            {
                var pair = part.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals("FileName", StringComparison.OrdinalIgnoreCase))
                    return pair[1].Trim();
            }
            return "";
        }

        public ThreeDML.DataSourceModels GetDataSourceModels(string projectName, string filePath, IFeatureLayer66 layer)
        {
            return new ThreeDML.DataSourceModels { Name = layer.TreeItem.Name, FilePath = filePath };
        }

        public object DisableGroundObject(IFeatureLayer66 layer)
        {
            bool state = layer.GroundObject;
            layer.GroundObject = false;
            return state;
        }

        public void RestoreGroundObject(IFeatureLayer66 layer, object state)
        {
            layer.GroundObject = (bool)state;
        }

        // has the host convert the .3dml at path into the .o3dml beside it
        public bool ConvertToO3DML(string path)
        {
            return host.ConvertToO3DML(path, Path.ChangeExtension(path, ".o3dml"));
        }

        // loads the mesh layer into the group of the layer, or at the root when there is no layer
        public IMeshLayer LoadMeshLayer(IFeatureLayer66 layer, string path)
        {
            return host.CreateMeshLayer(path, layer == null ? "" : layer.TreeItem.ParentGroupID);
        }

        // loads the mesh layer where the feature layer stands and removes the feature layer
        public bool ReplaceWithMeshLayer(IFeatureLayer66 layer, string path)
        {
            int index = host.IndexOf(layer.TreeItem.ID);
            if (index < 0) return false;
            host.CreateMeshLayer(path, layer.TreeItem.ParentGroupID, index);
            return RemoveLayer(layer);
        }

        public bool RemoveLayer(IFeatureLayer66 layer)
        {
            return host.DeleteItem(layer.TreeItem.ID);
        }
    }
}
