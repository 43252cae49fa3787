/*
 * Holds the symbols of one reel and moves them as the reel scrolls. Populate builds the strip from
 * the machine info, a cell-to-symbol lookup and the first set of landing symbols.
 * CreateSpinSymbolBuffer fills a looping stack of random symbols, TranslateSymbols moves both
 * stacks down and wraps spin symbols back to the top, and CreateWinSymbolBuffer stacks the chosen
 * result above them. When the result reaches the top row, the spin symbols are recycled and
 * notifySpinComplete fires. Symbols are requested from and recycled to the PrefabPoolManager, and
 * topSymbol records the highest placed symbol so that each new one stacks above it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class ReelSymbolContainer : SlotsBehavior
    {
        public delegate void SpinComplete();
        public event SpinComplete notifySpinComplete;
        
        /// <summary>
        /// UIWidget depth given to each newly placed symbol; LockSymbol raises a locked symbol 5
        /// above this.
        /// </summary>
        private const int ReelSymbolDepth = -190;
        /// <summary>
        /// The spin buffer covers (reelVisibleCells + 2) * 2 cells, for example 10 cells on a
        /// three-row reel. The strip must hold at least reelVisibleCells + 2 symbols before either
        /// buffer is built.
        /// </summary>
        private const int ReelSpinBufferCellPadding      = 2;
        private const int ReelSpinBufferSizeMultiplier   = 2;
        public const string Blank   = "blank";
        public const string SymbolLockType = "SYMBOL";
        
        public int reelId;
        public float reelWidth  = 0f;
        public float reelHeight = 0f;
        public float reelCenterPosition = 0f;
        public int   reelVisibleCells;
        public float idealSymbolHeight;
        public string superStackSymbolName;

        private Transform cachedTransform;
        
        private GameObject spinBufferGameObject;
        private Transform spinBufferGameObjectCachedTransform;

        private GameObject winBufferGameObject;
        private Transform winBufferGameObjectCachedTransform;
        
        #region Win/Spin symbol variables
             
        private const string BasicPostfix = "Basic$";
        private float halfIdealSymbolHeight;
        /// <summary>
        /// Both values are set in Populate: reelTopPosition is the centre of the top visible cell,
        /// and reelCutoff lies one cell below the centre of the bottom visible cell.
        /// </summary>
        private float reelTopPosition;
        private float reelCutoff;
        private static readonly Regex BasicPattern = new Regex(BasicPostfix);
        private List<Slots.Common.Model.SlotMachineInfo.Symbol> symbols;

        /// <summary>
        /// winSymbolBuffer holds the landing symbols bottom-up, in placement order;
        /// spinSymbolBuffer holds the looping spin symbols with the highest one at Last.
        /// </summary>
        private List<ReelSymbol> winSymbolBuffer;
        private LinkedList<ReelSymbol> spinSymbolBuffer;
        private Dictionary<int, ReelSymbol> lockedSymbols;
        /// <summary>
        /// Both lookups have one entry per strip cell: the index of the symbol covering that cell,
        /// and the last cell of that symbol's run. For example, heights 1, 2, 1 give [0, 1, 1, 2]
        /// and [0, 2, 2, 3].
        /// </summary>
        private List<int> cellToSymbolIndexLookup;
        private List<int> cellToSymbolBottomCellLookup;
        private Model.SlotMachineInfo machineInfo;

        private bool usesBlankSymbols;
        private bool stopping = false;
        private bool hasBeenDestroyed = false;

        /// <summary>
        /// y is a symbol centre in container-local units and cellHeight is the number of cells the
        /// symbol spans. topSymbol follows the highest symbol placed. Only winSymbol.y is used: it
        /// moves with the landing symbols, and the stop completes when it drops below
        /// reelTopPosition.
        /// </summary>
        private struct SymbolData
        {
            public float y;
            public string name;
            public int cellHeight;
        }
        private SymbolData topSymbol;
        private SymbolData winSymbol;
           
        public bool hasBonus {get {return !String.IsNullOrEmpty(bonusName); }}
        
        public string bonusName 
        {  
            get 
            {
                // Searches from index 1 up to Count - 2, skipping the first and last entries, and
                // returns the first bonus name it finds. With fewer than three entries it returns
                // an empty string.
                for (int n = winSymbolBuffer.Count - 1, i = 1; i < n; i++)
                {
                    ReelSymbol symbol = winSymbolBuffer[i];

                    if (symbol.isBonus)
                    {
                        return symbol.symbolName;
                    }
                }

                return string.Empty;
            }
        }

        #endregion
        
        #region State management
        
        public void Awake()
        {
            // Each buffer gets its own child object as a parent, kept at unit scale, so symbol
            // positions are in this container's local space.
            cachedTransform = transform;
            spinBufferGameObject = new GameObject("SpinBuffer");
            spinBufferGameObject.SetParentKeepLocalTransformation(cachedTransform);
            spinBufferGameObject.transform.localScale = Vector3.one;
            spinBufferGameObjectCachedTransform = spinBufferGameObject.transform;

            winBufferGameObject = new GameObject("WinBuffer");
            winBufferGameObject.SetParentKeepLocalTransformation (cachedTransform);
            winBufferGameObject.transform.localScale = Vector3.one;
            winBufferGameObjectCachedTransform = winBufferGameObject.transform;
            
            winSymbolBuffer = new List<ReelSymbol>();
            spinSymbolBuffer = new LinkedList<ReelSymbol>();
            symbols = new List<Model.SlotMachineInfo.Symbol>();
            lockedSymbols = new Dictionary<int, ReelSymbol>();
            
            cellToSymbolIndexLookup = new List<int>();
            cellToSymbolBottomCellLookup = new List<int>();

            hasBeenDestroyed = false;
        }
        
        public override void Start()
        {
            // base.Start finds stateMachine, so it must run before the subscription below; without
            // a state machine nothing here sets up the reel.
            base.Start();

            if (stateMachine != null && stateMachine.slotMachineModel != null)
            {
                stateMachine.slotMachineModel.MachineTypeChanged += OnMachineTypeChanged;

                // If machine info has already been set, use it
                if (stateMachine.slotMachineModel.currentMachineInfo != null)
                {
                    SetMachineInfo(stateMachine.slotMachineModel.currentMachineInfo);
                }
            }
        }

        public void OnDestroy()
        {
            if(stateMachine != null && stateMachine.slotMachineModel != null)
            {
                stateMachine.slotMachineModel.MachineTypeChanged -= OnMachineTypeChanged;
            }

            // Pooled symbols are handed back before the lists are nulled; hasBeenDestroyed then
            // makes later SetMachineInfo calls return early.
            ClearBuffers ();
            if (symbols != null)
            {
                symbols.Clear();
            }
            winSymbolBuffer = null;
            spinSymbolBuffer = null;
            cellToSymbolIndexLookup = null;
            cellToSymbolBottomCellLookup = null;

            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }

            hasBeenDestroyed = true;
        }
        
        private void OnMachineTypeChanged(Model.SlotMachineInfo oldMachineInfo, Model.SlotMachineInfo newMachineInfo)
        {
            if(oldMachineInfo != newMachineInfo)
            {
                SetMachineInfo(newMachineInfo);
            }
        }

        /// Intended to set up a reel's properties when a machine is created; clears off any buffers and containers first.
        public void SetMachineInfo(Model.SlotMachineInfo machineInfo)
        {
            if (hasBeenDestroyed)
            {
                // Fallback to prevent attempt at using destroyed object
                return;
            }

            // Clearing first returns the old symbols to the pool and empties the lookups, which
            // Populate appends to. The lookups are recreated in case they were nulled.
            ClearBuffers ();
            if (cellToSymbolIndexLookup == null)
            {
                cellToSymbolIndexLookup = new List<int>();
            }
            if (cellToSymbolBottomCellLookup == null)
            {
                cellToSymbolBottomCellLookup = new List<int>();
            }
            Populate (machineInfo);
        }
        
        private void ClearBuffers()
        {
            // Without a live pool manager the symbols are not recycled, but the lists are still
            // emptied.
            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                // Attempt to recycle objects
                foreach (ReelSymbol symbol in winSymbolBuffer)
                {
                    if (symbol != null && symbol.gameObject != null)
                    {
                        BehaviorSingleton<PrefabPoolManager>.instance.Recycle(symbol.gameObject);
                    }
                }
                foreach (ReelSymbol symbol in spinSymbolBuffer)
                {
                    if (symbol != null && symbol.gameObject != null)
                    {
                        BehaviorSingleton<PrefabPoolManager>.instance.Recycle(symbol.gameObject);
                    }
                }
            }

            if (winSymbolBuffer != null)
            {
                winSymbolBuffer.Clear();
            }
            if (spinSymbolBuffer != null)
            {
                spinSymbolBuffer.Clear();
            }
            if (cellToSymbolIndexLookup != null)
            {
                cellToSymbolIndexLookup.Clear();
            }
            if (cellToSymbolBottomCellLookup != null)
            {
                cellToSymbolBottomCellLookup.Clear();
            }
        }

        private string GetSymbolPrefabName(Model.SlotMachineInfo.Symbol symbol)
        {
            string symbolId = symbol.symbolName;

            // Names ending in Basic take the symbol's symbolGroup instead, so every such symbol in
            // one group maps to the same prefab name.
            if (BasicPattern.IsMatch(symbolId))
            {
                // Special case for *Basic symbols
                symbolId = symbol.symbolGroup;
            }

            return (machineInfo.themeName + "_ReelSymbol_" + symbolId);
        }

        private void InitSymbolPool()
        {
            foreach (Model.SlotMachineInfo.Symbol symbol in symbols)
            {
                string prefabName = GetSymbolPrefabName(symbol);

                // Each requested instance is recycled as soon as it arrives, so this step leaves
                // nothing under the spin buffer.
                BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, prefabName, spinBufferGameObjectCachedTransform, delegate (GameObject prefab) 
                {
                    BehaviorSingleton<PrefabPoolManager>.instance.Recycle(prefab);
                });
            }
        }
        
        /// Generates a symbol at the top of a given reel per its container data
        private void AddSymbolToBuffer(Model.SlotMachineInfo.Symbol symbol, bool usingSpinBuffer)
        {
            // New symbols are always stacked above topSymbol, so callers must set topSymbol before
            // the first call and add symbols from bottom to top.
            Transform parentTransform = winBufferGameObjectCachedTransform;

            if (usingSpinBuffer)
            {
                parentTransform = spinBufferGameObjectCachedTransform;
            }

            string prefabName = GetSymbolPrefabName(symbol);

            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, prefabName, parentTransform, delegate (GameObject prefab)
            {
                ReelSymbol newSymbol = prefab.GetComponent<ReelSymbol>();
                newSymbol.symbolName = symbol.symbolName;
                newSymbol.cellHeight = symbol.height;

                // Push the new symbol onto their resident buffer
                if (usingSpinBuffer)
                {
                    spinSymbolBuffer.AddLast(newSymbol);
                }
                else
                {
                    winSymbolBuffer.Add(newSymbol);
                }

                UIWidget widget = newSymbol.GetComponent<UIWidget>();

                if (widget != null)
                {
                    widget.depth = ReelSymbolDepth;
                }

                // The new centre sits half the new symbol's height above the top symbol's top
                // edge. For example, a top symbol at 150 with height 1 and a new height-2 symbol
                // give 150 + 75 + 150 = 375 when idealSymbolHeight is 150.
                Vector3 coords = new Vector3(0.0f, topSymbol.y, 0.0f);
                coords.y += topSymbol.cellHeight * halfIdealSymbolHeight + symbol.height * halfIdealSymbolHeight;
                newSymbol.transform.localPosition = coords;
            
                // topSymbol advances only when the pool callback runs, because the position is
                // computed inside it.
                topSymbol.y = coords.y;
                topSymbol.name = newSymbol.symbolName;
                topSymbol.cellHeight = symbol.height;
            });
        }
               
        public void CreateSpinSymbolBuffer()
        {
            if ( symbols.Count < (reelVisibleCells + ReelSpinBufferCellPadding))
            {
                return;
            }
            
            int symbolsToGenerate = (reelVisibleCells + ReelSpinBufferCellPadding) * ReelSpinBufferSizeMultiplier;
            // Random.Range with ints excludes the upper bound, so the start can be any index
            // except the last.
            int startingIndex = UnityEngine.Random.Range(0, (symbols.Count - 1));
            // i counts cells, not symbols, and rises only when a symbol is added; j walks the
            // strip cyclically from the random start.
            for (int i = 0, j = startingIndex; i < symbolsToGenerate; j = (j + 1) % symbols.Count)
            {
               
                Model.SlotMachineInfo.Symbol symbol = symbols[j];
                string symbolName = symbol.symbolName;
                int symbolHeight = symbol.height;
                
                // A multi-cell symbol that would run past the buffer size is skipped, so the
                // buffer never exceeds symbolsToGenerate cells.
                if ( symbolHeight > 1 && ( i + symbolHeight) > symbolsToGenerate)
                {
                    continue;
                }

                if (usesBlankSymbols)
                {
                    // On strips that contain blanks, blanks and non-blanks must alternate with the
                    // symbol below, so a symbol that would make two blanks or two non-blanks in a
                    // row is skipped.
                    if ((symbolName == Blank && topSymbol.name == Blank)
                        || (symbolName != Blank && topSymbol.name != Blank))
                    {
                        continue;
                    }
                }
  
                AddSymbolToBuffer(symbol, true);
                i += symbolHeight;
            }
        }
        
        public void CreateWinSymbolBuffer( int stopCellIndex )
        {
            // stopping is set even when the strip is too short, which keeps spin symbols from
            // wrapping in TranslateSymbols.
            stopping = true;
            
            if ( symbols.Count < (reelVisibleCells + ReelSpinBufferCellPadding))
            {
                return;
            }

            CullSpinBufferSymbols();
            // resultingEnd is the cell reelVisibleCells further along the strip from the stop
            // cell, moved to the last cell of the symbol covering it. For example, with 20 cells,
            // 3 visible and stop 18, (18 + 3) % 20 = 1.
            int resultingEnd = ((stopCellIndex + (reelVisibleCells)) % cellToSymbolIndexLookup.Count);
            resultingEnd = cellToSymbolBottomCellLookup[resultingEnd];

            // Holds a count of cells, made positive when the range wraps past the strip's end. If
            // cell 1 is a one-cell symbol, the example gives 1 + 20 - 18 = 3.
            int pixelDistanceMoved = (resultingEnd - stopCellIndex);
            if (pixelDistanceMoved < 0)
            {
                pixelDistanceMoved = ((resultingEnd + cellToSymbolIndexLookup.Count) - stopCellIndex);
            }
            
            // startingY is the centre a one-cell symbol would have if placed directly above
            // topSymbol, which is where the first landing symbol goes.
            float startingY = topSymbol.y + ((topSymbol.cellHeight+1) * halfIdealSymbolHeight);
            
            int cellIndex = resultingEnd;
            // Symbols are added from resultingEnd back towards stopCellIndex, each above the
            // previous one, until more than pixelDistanceMoved cells are covered. In the example,
            // cells 1, 0, 19 and 18 are added, so the stop cell is placed highest.
            for (int i = 0; i <= pixelDistanceMoved; )
            {
                int symbolIndex = cellToSymbolIndexLookup[cellIndex];
                Model.SlotMachineInfo.Symbol symbolCurrent = symbols[symbolIndex];
                AddSymbolToBuffer(symbolCurrent, false);
                i += symbolCurrent.height;
                
                cellIndex = ((cellIndex - symbolCurrent.height + cellToSymbolIndexLookup.Count) % cellToSymbolIndexLookup.Count);

            }
            
            
            // For one-cell symbols this is the centre of the stop cell's symbol: startingY plus 3
            // cells of idealSymbolHeight in the example.
            winSymbol.y = startingY + (pixelDistanceMoved) * idealSymbolHeight;
        }
        
        private void TranslateWinSymbols(float delta)
        {
            foreach ( ReelSymbol symbol in winSymbolBuffer )
            {
            
                Transform symbolTransform = symbol.transform;
                // Locked symbols keep their place, but winSymbol.y still moves, so the stop check
                // does not wait for them.
                if ( symbol.locked == false )
                {
                    symbolTransform.localPosition = new Vector3(0.0f, symbolTransform.localPosition.y - delta, 0.0f);
                }
            }
            winSymbol.y -= delta;
        }

        public void TranslateSymbols(float delta)
        {
            TranslateWinSymbols(delta);

            // Once the landing target passes reelTopPosition, the overshoot is undone. For
            // example, winSymbol.y 140 with reelTopPosition 150 translates by -10, moving
            // everything up 10 so the target sits exactly on the top row.
            if ( stopping && winSymbol.y < reelTopPosition)
            {
                TranslateWinSymbols(winSymbol.y - reelTopPosition);
                
                // topSymbol is taken from the highest win symbol, so the next spin buffer stacks
                // above the result.
                ReelSymbol topSymbolData = winSymbolBuffer[(winSymbolBuffer.Count - 1)];
                topSymbol.y = topSymbolData.transform.localPosition.y;
                topSymbol.cellHeight = topSymbolData.cellHeight;
                topSymbol.name = topSymbolData.symbolName;
                ResetSymbols();
                if (notifySpinComplete != null)
                {
                    notifySpinComplete();
                }
                return;
            }
            // After ResetSymbols the spin buffer is empty, so during the stop bounce only win
            // symbols move.
            if ( spinSymbolBuffer.Count < 1 )
            {
                return;
            }
            
            topSymbol.y -= delta;

            // Walks downwards from the highest spin symbol; nextNode is saved first because a
            // wrapped node is moved to the end of the list.
            for ( LinkedListNode<ReelSymbol> node = spinSymbolBuffer.Last; node != null; )
            {
                ReelSymbol symbol = node.Value;
                LinkedListNode<ReelSymbol> nextNode = node.Previous;
                Transform symbolTransform = symbol.transform;
                
                Vector3 symbolTransformPos = new Vector3(0.0f, symbolTransform.localPosition.y - delta, 0.0f);
                
                float halfSymbolSize = (symbol.cellHeight * halfIdealSymbolHeight);
                // While the reel is not stopping, a symbol whose top edge falls below reelCutoff
                // is moved just above topSymbol and becomes Last, which makes the buffer loop.
                // While stopping, symbols run off the bottom and the landing symbols follow them
                // in.
                if ( !stopping && ((symbolTransformPos.y + halfSymbolSize) < reelCutoff) )
                {
                    symbolTransformPos.y = topSymbol.y + ((topSymbol.cellHeight) * halfIdealSymbolHeight) + halfSymbolSize;
                    
                    // Reorder the symbols for subsequent loops
                    spinSymbolBuffer.Remove(node);
                    spinSymbolBuffer.AddLast(node);
                }
                
                symbolTransform.localPosition = symbolTransformPos;
                
                node = nextNode;
            }

            // topSymbol is re-read from the highest spin symbol, so later wraps and
            // CreateWinSymbolBuffer stack above it.
            ReelSymbol lastSymbol = spinSymbolBuffer.Last.Value;
            topSymbol.name = lastSymbol.symbolName;
            topSymbol.cellHeight = lastSymbol.cellHeight;
            topSymbol.y = lastSymbol.transform.localPosition.y;
        }
        
        private void SnapWinSymbolsToCellGrid()
        {
            // A negative difference moves symbols up; after the bounce tween this brings
            // winSymbol.y back to reelTopPosition.
            TranslateWinSymbols((winSymbol.y - reelTopPosition));
        }
        
        private void CullSpinBufferSymbols()
        {
            // Walking down from the top, spin symbols whose bottom edge is above a line one cell
            // over the top row are hidden, until the first symbol at or below that line. For
            // example, with reelTopPosition 150 and idealSymbolHeight 150, a one-cell symbol at
            // 400 (bottom 325) is hidden and one at 360 (bottom 285) is kept.
            float deathLine = reelTopPosition + idealSymbolHeight; 
            LinkedListNode<ReelSymbol> node = spinSymbolBuffer.Last;
            for ( ; node != null; node = node.Previous)
            {
                ReelSymbol symbol = node.Value;
                float symbolPosition = symbol.transform.localPosition.y;
                float symbolSize = symbolPosition - (symbol.cellHeight * halfIdealSymbolHeight);
                
                if ( symbolSize <= deathLine )
                {
                    break;
                }
                symbol.gameObject.SetActive(false);
            }
            
            // The first kept symbol becomes topSymbol, so the landing symbols stack directly above
            // the visible spin symbols. Hidden symbols stay in the buffer until ResetSymbols
            // recycles them.
            if (node != null)
            {
                ReelSymbol lastSymbol = node.Value;
                topSymbol.name = lastSymbol.symbolName;
                topSymbol.cellHeight = lastSymbol.cellHeight;
                topSymbol.y = lastSymbol.transform.localPosition.y;
            }
        }
        
        private void ResetSymbols()
        {
            stopping = false;
            
            foreach ( ReelSymbol symbol in spinSymbolBuffer)
            {
                BehaviorSingleton<PrefabPoolManager>.instance.Recycle(symbol.gameObject);
            }
            spinSymbolBuffer.Clear();
            
            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet; win symbols whose top edge is below reelCutoff go back to the pool.
            for(int i = (winSymbolBuffer.Count - 1); i >= 0; --i)
            {
                ReelSymbol symbol = winSymbolBuffer[i];
                float halfSymbolSize = (symbol.cellHeight * halfIdealSymbolHeight);
                float symbolPosition = symbol.transform.localPosition.y + halfSymbolSize;
                
                if ((symbolPosition) < reelCutoff)
                {
                    BehaviorSingleton<PrefabPoolManager>.instance.Recycle(symbol.gameObject);
                    winSymbolBuffer.RemoveAt(i);
                }
            }
        }

        public void ExpandSymbols()
        {
            // We want the symbols to fit on their own cells first so that
            // when we're translating these extending symbols, we know for sure
            // they're going to make it to (0,0,0)
            SnapWinSymbolsToCellGrid();

            // Only ExpandingSymbol subclasses respond; other symbols are left as they are.
            foreach (ReelSymbol symbol in winSymbolBuffer)
            {
                if (symbol is ExpandingSymbol)
                {
                    (symbol as ExpandingSymbol).Expand();
                }
            }    
        }
        #endregion

        #region Symbol Locks
        public void LockSymbol(int lockIndex)
        {
            // lockIndex counts back from the second-to-last win symbol. For example, with 5
            // entries, lockIndex 0 is index 3 and lockIndex 1 is index 2.
            int index = (winSymbolBuffer.Count - 2) - lockIndex;
            ReelSymbol symbol = winSymbolBuffer[index];
            
            symbol.Lock();
            
            // Lock is applied on every call, but the depth is raised by 5 and the symbol recorded
            // only the first time an index is locked, so repeated locks do not stack depth.
            if (!lockedSymbols.ContainsKey(lockIndex))
            {
                symbol.GetComponent<UIWidget>().depth += 5;
                lockedSymbols.Add(lockIndex, symbol);
            }
        }
        public void UnlockSymbol(int index)
        {
            if (lockedSymbols.ContainsKey(index))
            {
                lockedSymbols[index].Unlock();
                lockedSymbols[index].GetComponent<UIWidget>().depth -= 5;
                lockedSymbols.Remove(index);
            }

        }
        
        public void UnlockAllSymbols()
        {
            foreach (ReelSymbol symbol in lockedSymbols.Values)
            {
                symbol.Unlock();
            }
            
            lockedSymbols.Clear();
        }
        #endregion
        
        #region Container Info
        public int symbolsCount
        {
            get
            {
                return symbols != null ? symbols.Count : 0;
            }
        }
        
        public string GetCellName(int cellIndex)
        {
            // cellIndex is a strip cell, not a symbol index, so a two-cell symbol answers for both
            // of its cells.
            int symbolIndex = cellToSymbolIndexLookup[cellIndex];
            
            return symbols[symbolIndex].symbolName;
        }
        
        public int GetSymbolIndex(string symbolName)
        {
            for ( int i = 0, s = symbols.Count; i < s; i++ )
            {
                if ( symbolName == symbols[i].symbolName )
                {
                    return i;
                }
            }
            // An unknown name is logged and reported as 0, which cannot be told apart from the
            // first strip symbol.
            Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Warning("Did not find symbol " + symbolName);
            return 0;
        }
        #endregion
        #region Setup
        
        // Assumes:
        // (top)
        // ------
        // | xx |
        // | x x|
        // | xxx|
        // ++++++
        // ++++++
        // (bottom)
        // where the visible region is determined by the reelVisibleCells
        protected void Populate(Model.SlotMachineInfo info)
        {   
            // Rebuilds the strip from the names listed for reelId. The cell lookups are appended
            // to, so callers must clear them first, as SetMachineInfo does.
            machineInfo = info;
            List<string> reelData = info.reels[reelId].symbols;
            symbols = new List<Model.SlotMachineInfo.Symbol>();
            usesBlankSymbols = false;
            
            halfIdealSymbolHeight = idealSymbolHeight * 0.5f;
            reelTopPosition = reelCenterPosition;
            // For example, with reelCenterPosition 0, idealSymbolHeight 150 and 3 visible cells,
            // reelTopPosition is 150 and reelCutoff is -300.
            reelTopPosition +=  halfIdealSymbolHeight * (reelVisibleCells - 1);
            
            reelCutoff = reelCenterPosition;
            reelCutoff -= halfIdealSymbolHeight * (reelVisibleCells + 1);
            
            int numSymbols = reelData.Count;
            for ( int i = 0; i < numSymbols; i++)
            {
                Model.SlotMachineInfo.Symbol symbol = info.GetSymbol(reelData[i]);
                symbols.Add(symbol);
                
                if (symbol.symbolName == Blank)
                {
                    usesBlankSymbols = true;
                }
                
                if (cellToSymbolIndexLookup != null && cellToSymbolBottomCellLookup != null)
                {
                    int lastCell = (cellToSymbolIndexLookup.Count + symbol.height) - 1;
                    for (int j = 0; j < symbol.height; j++)
                    {
                        cellToSymbolIndexLookup.Add(i);
                        cellToSymbolBottomCellLookup.Add(lastCell);
                    }
                        
                }
            }

            InitSymbolPool();

            // Starting topSymbol at reelCutoff with height 1 puts the first landing symbol's
            // centre one cell higher: at -150 in the example, the bottom visible cell. Further
            // one-cell symbols land at 0, 150 and 300.
            topSymbol.y = reelCutoff;
            topSymbol.cellHeight = 1;

            // Generate winning symbols
            for (int i = 0, n = (reelVisibleCells + 1), j = 0; i < n && j < numSymbols ; j++)
            {
                // Fills reelVisibleCells + 1 cells from the start of the strip, or fewer if the
                // strip runs out.
                AddSymbolToBuffer(symbols[j], false);
                i += symbols[j].height;

                if(symbols[j].lockType == SymbolLockType)
                {
                    // Indexing winSymbolBuffer by j relies on each pool callback having already
                    // appended its symbol.
                    winSymbolBuffer[j].Lock();
                }
            }
        }
    }
    
    #endregion
}
