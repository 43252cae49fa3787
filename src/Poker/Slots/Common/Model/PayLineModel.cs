/*
 * Turns a pay line's list of flat cell indexes into row and column pairs for a grid of a given
 * size. It caches the converted list and recomputes it only when the grid size passed in differs
 * from the last call.
 */
using System.Collections.Generic;

namespace Wellezo.Poker.Slots.Common.Model
{
    public struct PayLineNode
    {
        public int row;
        public int column;

        public PayLineNode(int row, int column)
        {
            this.row = row;
            this.column = column;
        }
    }

    public class PayLineModel
    {
        private List<int> rawNodes;
        private int cachedRows = 0;
        private int cachedColumns = 0;
        private List<PayLineNode> cachedNodes;

        public PayLineModel(List<int> nodes)
        {
            this.rawNodes = nodes;
        }

        public PayLineModel(params int[] nodes)
        {
            this.rawNodes = new List<int>(nodes);
        }

        public List<PayLineNode> GetNodes(int numRows, int numColumns)
        {
            // Callers with the same grid size get back the same cached list instance. Because the
            // cached size starts at 0 by 0, the first call with a real grid size always computes
            // the list.
            if (numRows != this.cachedRows || numColumns != this.cachedColumns)
            {
                List<PayLineNode> nodes = new List<PayLineNode>();

                foreach (int node in this.rawNodes)
                {
                    // Indexes run down each column first. With 3 rows, index 7 gives row 7 % 3 = 1
                    // and column 7 / 3 = 2. The column count is used only as part of the cache
                    // key.
                    nodes.Add(new PayLineNode(node % numRows, node / numRows));
                }

                this.cachedRows = numRows;
                this.cachedColumns = numColumns;
                this.cachedNodes = nodes;
            }

            return this.cachedNodes;
        }
    }
}
