/*
 * Buckets items into a square latitude/longitude grid so that lookups touch only nearby cells.
 * Every method maps a position to integer cell indices, then to one int key into the shared cells
 * map, where each cell holds named lists. The single-element insert appends to the "default" list,
 * and the list overload stores a caller's list under its own name. GetDataInBounds flattens all
 * lists of every covered cell.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class HashGrid<T>
    {
        public float cellSize;
        public float minLatitude = -90;
        public float maxLatitude = 90;
        public float minLongitude = -180;
        public float maxLongitude = 180;

        public Dictionary<int, Dictionary<string, List<T>>> cells = new Dictionary<int, Dictionary<string, List<T>>>();
        
        public HashGrid(float cellSize)
        {
            this.cellSize = cellSize;
        }

        public Vector2Int GetHashCoordinates(Vector2 position)
        {
            var latitude = position.x;
            var longitude = position.y;
            
            // Example with cellSize 1: position (10.5, 20.2) gives x = floor(100.5) = 100 and y =
            // floor(200.2) = 200, and a point below the minimum gives a negative index.
            var x = Mathf.FloorToInt((latitude - minLatitude) / cellSize);
            var y = Mathf.FloorToInt((longitude - minLongitude) / cellSize);
            return new Vector2Int(x, y);
        }

        public int GetHashKey(Vector2 position)
        {
            var coords = GetHashCoordinates(position);
            // Packs the two indices as x*1000 + y, so (100, 200) becomes 100200; keys stay
            // distinct per cell only while y is between 0 and 999, and GetDataInBounds repeats
            // this formula inline.
            return coords.x * 1000 + coords.y;
        }

        /// <summary>
        /// Stores owners by reference under key, replacing any list already stored under that name
        /// in the cell.
        /// </summary>
        public void InsertElement(Vector2 position, List<T> owners, string key)
        {
            var gird = GetHashKey(position);
            if (!cells.ContainsKey(gird))
            {
                cells[gird] = new Dictionary<string, List<T>>();
            }

            cells[gird][key] = owners;
        }
        
        public void InsertElement(Vector2 position, T element)
        {
            var gird = GetHashKey(position);
            if (!cells.ContainsKey(gird))
            {
                cells[gird] = new Dictionary<string, List<T>>();
            }
            
            var key = "default";  // Использовать ключ по умолчанию
            if (!cells[gird].ContainsKey(key))
            {
                cells[gird][key] = new List<T>();
            }

            cells[gird][key].Add(element);
        }

        public bool HasCell(Vector2 position)
        {
            var key = GetHashKey(position);
            return cells.ContainsKey(key);
        }

        /// <summary>
        /// A missing cell yields a fresh empty dictionary that is not added to cells, so writing to
        /// it leaves the grid unchanged; an existing cell's dictionary is returned itself, so
        /// changes to it do reach the grid.
        /// </summary>
        public Dictionary<string, List<T>> GetData(Vector2 position)
        {
            var gird = GetHashKey(position);
            if (!cells.ContainsKey(gird))
            {
                return new Dictionary<string, List<T>>();
            }
            
            return cells[gird];
        }
        
        /// <summary>
        /// Returns the north-east corner first and the south-west corner second; for cellSize 1 and
        /// position (10.5, 20.2) that is (11, 21) then (10, 20).
        /// </summary>
        public Vector2[] GetCellBounds(Vector2 position)
        {
            Vector2Int coords = GetHashCoordinates(position);
            Vector2 neBounds = new Vector2(
                (coords.x + 1) * cellSize + minLatitude, 
                (coords.y + 1) * cellSize + minLongitude);
            
            Vector2 wsBounds = new Vector2(
                coords.x * cellSize + minLatitude, 
                coords.y * cellSize + minLongitude);
            
            return new [] {neBounds, wsBounds};
        }
        
        /// <summary>
        /// Every cell in the inclusive index range between the two corners is visited, so results
        /// can include elements slightly outside the rectangle; corners passed in the wrong order
        /// give an empty list.
        /// </summary>
        public List<T> GetDataInBounds(Vector2 swBounds, Vector2 neBounds)
        {
            var elements = new List<T>();

            Vector2Int minCell = GetHashCoordinates(swBounds);
            Vector2Int maxCell = GetHashCoordinates(neBounds);

            for (int x = minCell.x; x <= maxCell.x; ++x)
            {
                for (int y = minCell.y; y <= maxCell.y; ++y)
                {
                    var key = x * 1000 + y;
                    if (cells.TryGetValue(key, out var group))
                    {
                        foreach (var element in group.Values)
                        {
                            elements.AddRange(element);
                        }
                    }
                }
            }

            return elements;
        }

        public void Clear()
        {
            cells.Clear();
        }
    }
}
