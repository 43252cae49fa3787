using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.UI
{
    /// <summary>
    /// A named atlas of downloaded pictures (the players' profile pictures at a table) shared by
    /// every widget that shows one. The atlas has a fixed number of cells; a picture takes a cell
    /// when added and gives it back once no widget references it any more. Scripts find the atlas
    /// by name (GetAtlasManager) and count themselves as users of it (AddManagerReference); when
    /// the last user lets go, every picture is dropped.
    /// </summary>
    public class DynamicTextureAtlasManager : Behavior
    {
        private static readonly Dictionary<string, DynamicTextureAtlasManager> managers = new Dictionary<string, DynamicTextureAtlasManager>();

        [SerializeField, RequireField]
        private string atlasName;

        [SerializeField]
        private int atlasSize = 1024;

        [SerializeField]
        private int cellSize = 128;

        private Texture2D atlasTexture;

        private int managerReferences;

        /// <summary>
        /// One cell of the atlas holding one picture.
        /// </summary>
        private class Cell
        {
            public Texture2D texture;
            public readonly List<UITexture> references = new List<UITexture>();
        }

        private readonly List<Cell> freeCells = new List<Cell>();
        private readonly Dictionary<string, Cell> cellsByUrl = new Dictionary<string, Cell>();

        public static DynamicTextureAtlasManager GetAtlasManager(string atlasName)
        {
            DynamicTextureAtlasManager manager;
            if (string.IsNullOrEmpty(atlasName) || !managers.TryGetValue(atlasName, out manager))
            {
                return null;
            }
            return manager;
        }

        private void Awake()
        {
            AssertTrue(!string.IsNullOrEmpty(atlasName), "atlasName is not set", "atlas");
            AssertTrue(cellSize > 0 && atlasSize >= cellSize, "cellSize={0} does not fit atlasSize={1}", cellSize, atlasSize, "atlas");

            atlasTexture = new Texture2D(atlasSize, atlasSize);
            atlasTexture.name = atlasName;

            int cellsPerSide = atlasSize / cellSize;
            for (int i = 0; i < cellsPerSide * cellsPerSide; i++)
            {
                freeCells.Add(new Cell());
            }

            if (managers.ContainsKey(atlasName))
            {
                Singleton<Log>.instance.Warning("DynamicTextureAtlasManager replacing an atlas already named {0}", atlasName);
            }
            managers[atlasName] = this;
        }

        private void OnDestroy()
        {
            DynamicTextureAtlasManager registered;
            if (managers.TryGetValue(atlasName, out registered) && registered == this)
            {
                managers.Remove(atlasName);
            }
            ClearTextures();
        }

        public Texture2D GetAtlasTexture()
        {
            return atlasTexture;
        }

        public void AddManagerReference()
        {
            managerReferences++;
        }

        public void RemoveManagerReference()
        {
            if (managerReferences == 0)
            {
                Singleton<Log>.instance.Warning("DynamicTextureAtlasManager {0} has no reference to remove", atlasName);
                return;
            }

            managerReferences--;
            if (managerReferences == 0)
            {
                ClearTextures();
            }
        }

        public bool HasTexture(string url)
        {
            return !string.IsNullOrEmpty(url) && cellsByUrl.ContainsKey(url);
        }

        /// <summary>
        /// False when the url is already in the atlas or no cell is free.
        /// </summary>
        public bool AddTexture(string url, Texture2D texture)
        {
            if (string.IsNullOrEmpty(url) || texture == null || cellsByUrl.ContainsKey(url))
            {
                return false;
            }

            if (freeCells.Count == 0)
            {
                Singleton<Log>.instance.Warning("DynamicTextureAtlasManager {0} is full, cannot add url={1}", atlasName, url);
                return false;
            }

            Cell cell = freeCells[0];
            freeCells.RemoveAt(0);
            cell.texture = texture;
            cellsByUrl[url] = cell;
            return true;
        }

        /// <summary>
        /// Shows the picture of url on the widget and counts the widget as its user.
        /// </summary>
        public void ReferenceTexture(string url, UITexture target)
        {
            Cell cell;
            if (target == null || !cellsByUrl.TryGetValue(url, out cell))
            {
                return;
            }

            if (!cell.references.Contains(target))
            {
                cell.references.Add(target);
            }
            target.mainTexture = cell.texture;
            target.uvRect = new Rect(0f, 0f, 1f, 1f);
        }

        /// <summary>
        /// The widget no longer shows the picture; a picture nobody shows frees its cell.
        /// </summary>
        public void DereferenceTexture(string url, UITexture target)
        {
            Cell cell;
            if (!cellsByUrl.TryGetValue(url, out cell))
            {
                return;
            }

            cell.references.Remove(target);
            if (cell.references.Count == 0)
            {
                ReleaseCell(url, cell);
            }
        }

        private void ReleaseCell(string url, Cell cell)
        {
            cellsByUrl.Remove(url);
            cell.texture = null;
            cell.references.Clear();
            freeCells.Add(cell);
        }

        private void ClearTextures()
        {
            foreach (KeyValuePair<string, Cell> entry in new List<KeyValuePair<string, Cell>>(cellsByUrl))
            {
                ReleaseCell(entry.Key, entry.Value);
            }
        }
    }
}
