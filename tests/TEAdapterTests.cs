/*
 * Tests TEAdapter's connection-string parsing and its layer filter against the shared in-process
 * host, emptying its project before each test.
 */
using System.Linq;
using TerraExplorerX;
using Xunit;

namespace ThreeDMLTool.Tests
{
    public class TEAdapterTests
    {
        private readonly TerraExplorer host = TerraExplorer.Current;

        public TEAdapterTests()
        {
            // The project is shared with FormTests and nothing else empties it between tests; the
            // assembly-wide switch-off of parallel tests keeps the two classes from running at
            // once.
            FormTests.ClearProject();
        }

        /// <summary>
        /// The cases cover FileName given first, a lowercase key with spaces and a trailing
        /// semicolon, whose empty last part has no '=' and is skipped, and a source with no
        /// FileName, which gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("FileName=/data/a.shp;TEPlugName=OGR", "/data/a.shp")]
        [InlineData("TEPlugName=OGR; filename = /data/b.gpkg ;", "/data/b.gpkg")]
        [InlineData("TEPlugName=WFS;Server=localhost", "")]
        public void GetFeatureLayerPath_TakesTheFileNameOfTheConnectionString(string connectionString, string path)
        {
            var layer = host.CreateFeatureLayer("a", connectionString, LayerGeometryType.Point, true, false);
            Assert.Equal(path, new TEAdapter().GetFeatureLayerPath(layer));
        }

        [Fact]
        public void GetCompatibleLayers_KeepsOnlyPointLayersShownAsModels()
        {
            host.CreateFeatureLayer("models", "FileName=a.shp", LayerGeometryType.Point, true, false);
            host.CreateFeatureLayer("points", "FileName=b.shp", LayerGeometryType.Point, false, false);
            host.CreateFeatureLayer("polygons", "FileName=c.shp", LayerGeometryType.Polygon, true, false);
            // The mesh layer is not a feature layer at all, so OfType drops it before the geometry
            // and model checks.
            host.CreateMeshLayer("d.3dml", "");
            Assert.Equal(new[] { "models" }, new TEAdapter().GetCompatibleLayers().Select(layer => layer.TreeItem.Name));
        }
    }
}
