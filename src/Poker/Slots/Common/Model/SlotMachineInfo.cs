/*
 * Turns one slot machine configuration dictionary into typed data: theme, machine type,
 * mode-to-type mappings, bet steps, win states, grouped symbols, reels, paylines and rules. The
 * constructor runs the Populate methods one after another, and each reads its own key. Each
 * Populate method first sets its property to null and leaves it null when its key is missing or
 * holds an empty collection, so readers must check for null. Only a missing bet increment list
 * logs a warning. GetSymbol looks up a parsed symbol by name after construction.
 */
#define CASINO_LOG
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using System;
using System.Collections.Generic;

namespace Wellezo.Poker.Slots.Common.Model 
{
	public class SlotMachineInfo
	{
		public const string MachineThemeKey = "themeName";
		public const string MachineTypeKey = "machineType";
		public const string MachineMappingsKey = "machineMappings";
		public const string BetIncrementsKey = "betIncrements";
		public const string WinStatesKey = "winStates";
		public const string SymbolsKey = "symbols";
		public const string ReelsKey = "reels";
		public const string PaylinesKey = "payLines";
		public const string RulesKey = "rules";
		/// <summary>
		/// Used as the machine type when the configuration has no machineType entry.
		/// </summary>
		public const string MachineTypeDefault = "normal";
		
		public string themeName { get; private set; }
		public string machineType { get; private set; }
		/// <summary>
		/// Keys and values both come from the configuration's mapping object, with each value
		/// turned into text.
		/// </summary>
		public Dictionary<string, string> machineMappings { get; private set; }
		public List<int> betIncrements { get; private set; }
		public List<WinState> winStates { get; private set; }
		public List<Symbol> symbols { get; private set; }
		public List<Reel> reels { get; private set; }
		/// <summary>
		/// One inner list per payline, holding the integer positions read for that line.
		/// </summary>
		public List<List<int>> payLines { get; private set; }
		public List<Rule> rules { get; private set; }

		public SlotMachineInfo(CheckableDictionary infoDictionary)
		{
			// Null when the configuration has no theme entry, since null is passed as the default.
			themeName = infoDictionary.GetString(MachineThemeKey, null);
			machineType = infoDictionary.GetString(MachineTypeKey, MachineTypeDefault);
			PopulateMachineMappings(infoDictionary);
			PopulateBetIncrements(infoDictionary);
			PopulateWinStates(infoDictionary);
			PopulateSymbols(infoDictionary);
			PopulateReels(infoDictionary);
			PopulatePaylines(infoDictionary);
			PopulateRules(infoDictionary);
		}

		/// <summary>
		/// Linear search that returns the first symbol whose name matches exactly, or null if none
		/// does. When two groups hold the same name, the one reached first while walking the group
		/// keys wins.
		/// </summary>
		public Symbol GetSymbol(string symbolName)
		{
			foreach (Symbol symbol in this.symbols)
			{
				if (symbol.symbolName == symbolName)
				{
					return symbol;
				}
			}
			
			return null;
		}

		private void PopulateMachineMappings(CheckableDictionary infoDictionary)
		{
			machineMappings = null;
			Dictionary<string, object> dict = infoDictionary.GetDictionary(MachineMappingsKey);
			// A missing or empty mapping object leaves machineMappings null rather than empty.
			if (dict == null || dict.Count < 1) 
			{
				return;
			}
			
			machineMappings = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> kvp in dict)
			{
				// The source is a dictionary, so its keys are unique and Add cannot hit a
				// duplicate.
				machineMappings.Add(kvp.Key, kvp.Value.ToString());
			}
		}

		private void PopulateBetIncrements(CheckableDictionary infoDictionary)
		{
			betIncrements = null;
			List<object> arrBetIncrements = infoDictionary.GetArray(BetIncrementsKey);
			if (arrBetIncrements == null || arrBetIncrements.Count < 1)
			{
				Casino.Singleton<Log>.instance.Warning("No bet increment values found in slot machine info");
				return;
			}
			
			betIncrements = new List<int>();
			foreach (object betIncrement in arrBetIncrements)
			{
				// Convert.ToInt32 accepts boxed long, double or numeric string values. A double is
				// rounded to nearest with ties to even, so 2.5 becomes 2, and a value outside the
				// int range throws OverflowException.
				betIncrements.Add(Convert.ToInt32(betIncrement));
			}
		}

		private void PopulateWinStates(CheckableDictionary infoDictionary)
		{
			winStates = null;
			
			CheckableList arrWinStates = infoDictionary.GetArrayCheckable<CheckableList>(WinStatesKey);
			if (arrWinStates == null || arrWinStates.Count < 1)
			{
				return;
			}

			winStates = new List<WinState>();
			for (int i = 0, count = arrWinStates.Count; i < count; ++i)
			{
				// Each element is read as a dictionary, so a win state stored as anything else is
				// not handled here.
				CheckableDictionary dict = arrWinStates.GetDictionaryCheckable<CheckableDictionary>(i);
				WinState item = new WinState();
				item.type = dict.GetString(WinState.TypeKey, null);
				// A win state without a multiplier counts as 1.
				item.multiplier = dict.GetInt(WinState.MultiplierKey, 1);	
				winStates.Add(item);
			}
		}

		public class WinState
		{			
			public const string TypeKey = "type";
			public const string MultiplierKey = "multiplier";

			public string type;
			public int multiplier;	
		}

		private void PopulateSymbols(CheckableDictionary infoDictionary)
		{
			symbols = null;
			
			// Symbols are stored as an object of group name to array of symbol objects, not as a
			// flat array.
			CheckableDictionary symbolsDict = infoDictionary.GetDictionaryCheckable<CheckableDictionary>(SymbolsKey);
			if (symbolsDict == null || symbolsDict.Count < 1)
			{
				return;
			}

			symbols = new List<Symbol>();
			// The flat symbols list follows the order in which the group keys are enumerated, with
			// each group's array order kept.
			foreach (string key in symbolsDict.keys)
			{				
				CheckableList arrSymbols = symbolsDict.GetArrayCheckable<CheckableList>(key);
				
				for (int i = 0, count = arrSymbols.Count; i < count; ++i)
				{
					CheckableDictionary dict = arrSymbols.GetDictionaryCheckable<CheckableDictionary>(i);

					Symbol item = new Symbol();
					// Keeps the group name so the flattening step does not lose it.
					item.symbolGroup = key;
					item.symbolName = dict.GetString(Symbol.SymbolNameKey, null);
					item.multiplier = dict.GetInt(Symbol.MultiplierKey, 1);		
					item.bonusType = dict.GetString(Symbol.BonusTypeKey, null);
					item.wildType = dict.GetString(Symbol.WildTypeKey, null);
					item.lockType = dict.GetString(Symbol.LockTypeKey, null);
					// Height defaults to 1, multiplier to 1 and superStack to false when those
					// entries are absent.
					item.height = dict.GetInt(Symbol.HeightKey, 1);
					item.isSuperStack = dict.GetBool(Symbol.SuperStackKey, false);

					symbols.Add(item);
				}
			}
		}

		public class Symbol
		{
			public const string SymbolNameKey = "symbolName";
			public const string MultiplierKey = "multiplier";
			public const string BonusTypeKey = "bonusType";
			public const string WildTypeKey = "wildType";
			public const string LockTypeKey = "lockType";
			public const string HeightKey = "height";
			public const string SuperStackKey = "superStack";

			public string symbolName;
			public int multiplier;
			public string bonusType;
			public string wildType;
			public string lockType;
			public int height;
			public bool isSuperStack;
			public string symbolGroup;
		}

		private void PopulateReels(CheckableDictionary infoDictionary)
		{
			reels = null;

			CheckableList arrReels = infoDictionary.GetArrayCheckable<CheckableList>(ReelsKey);
			if (arrReels == null || arrReels.Count < 1)
			{
				return;
			}
			
			reels = new List<Reel>();
			for (int i = 0, count = arrReels.Count; i < count; ++i)
			{
				CheckableDictionary dict = arrReels.GetDictionaryCheckable<CheckableDictionary>(i);
				
				Reel arrayItem = new Reel();
				// A reel without a height entry gets the default of 3.
				arrayItem.height = dict.GetInt(Reel.HeightKey, Reel.HeightDefault);

				// The outer SymbolsKey is used here; it holds the same text as Reel.SymbolsKey.
				CheckableList arrSymbols = dict.GetArrayCheckable<CheckableList>(SymbolsKey);
				if(arrSymbols == null || arrSymbols.Count < 1)
				{
					// A reel with no symbols is dropped, which shifts later reels down. With three
					// reels where the second is empty, the third ends up at index 1.
					continue;
				}
				
				arrayItem.symbols = new List<string>();
				for (int j = 0, countSymbols = arrSymbols.Count; j < countSymbols; ++j)
				{
					string symbolName = arrSymbols.GetStringStrict(j);
					arrayItem.symbols.Add(symbolName);
				}

				reels.Add(arrayItem);
			}
		}

		public class Reel
		{
			public const string HeightKey = "height";
			public const string SymbolsKey = "symbols";
			public const int HeightDefault = 3;

			public int height;
			public List<string> symbols;
		}

		private void PopulatePaylines(CheckableDictionary infoDictionary)
		{
			payLines = null;

			CheckableList arrPaylines = infoDictionary.GetArrayCheckable<CheckableList>(PaylinesKey);
			if (arrPaylines == null || arrPaylines.Count < 1)
			{
				return;
			}

			payLines = new List<List<int>>();
			for (int i = 0, count = arrPaylines.Count; i < count; ++i)
			{
				List<int> payLine = new List<int>();

				// Each payline is itself an array, and its positions are converted the same way as
				// bet increments.
				List<object> arrPaylinePositions = arrPaylines.GetArrayStrict(i);
				foreach (object payLinePosition in arrPaylinePositions)
				{
					payLine.Add(Convert.ToInt32(payLinePosition));	
				}
				
				payLines.Add(payLine);
			}
		}

		private void PopulateRules(CheckableDictionary infoDictionary)
		{
			rules = null;

			CheckableList arrRules = infoDictionary.GetArrayCheckable<CheckableList>(RulesKey);
			if (arrRules == null || arrRules.Count < 1)
			{
				return;
			}

			rules = new List<Rule>();
			for (int i = 0, count = arrRules.Count; i < count; ++i)
			{
				CheckableDictionary dict = arrRules.GetDictionaryCheckable<CheckableDictionary>(i);
				if (dict == null || dict.Count < 1) 
				{
					// Null or empty rule objects are skipped.
					continue;
				}

				Rule rule = new Rule();
				rule.type = dict.GetString(Rule.TypeKey, null);
				rule.bonusType = dict.GetString(Rule.BonusTypeKey, null);
				CheckableList arrEntries = dict.GetArrayCheckable<CheckableList>(Rule.EntriesKey);
				if (arrEntries == null || arrEntries.Count < 1)
				{
					// A rule with no entries is dropped even though its type and bonus type were
					// already read.
					continue;
				}
				
				rule.entries = new List<RuleEntry>();
				for (int j = 0, countEntries = arrEntries.Count; j < countEntries; ++j)
				{
					Dictionary<string, object> dicEntry = arrEntries.GetDictionaryStrict(j);
					// The entry keeps the raw dictionary, and values are only read later through
					// Get.
					RuleEntry entry = new RuleEntry(dicEntry);
					rule.entries.Add(entry);
				}
				
				rules.Add(rule);
			}
		}

		public class Rule
		{
			public const string TypeKey = "type";
			public const string BonusTypeKey = "bonusType";
			public const string EntriesKey = "entries";

			public string type;
			public string bonusType;
			public List<RuleEntry> entries;
		}

		public class RuleEntry
		{
			public const string TypeKey = "type";

			public string type;
			private Dictionary<string, object> dict;

			public RuleEntry(Dictionary<string, object> inDict)
			{
				dict = inDict;
			}

			/// <summary>
			/// Casts the stored object straight to T. A missing key throws KeyNotFoundException,
			/// and a boxed value whose type differs from T throws InvalidCastException; for
			/// example, a stored long cannot be read as int.
			/// </summary>
			public T Get<T>(string key)
			{
				return (T)dict[key];
			}
		}
	}
}
