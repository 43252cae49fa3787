/*
 * Holds two slot machine definitions written as JSON inside C# verbatim strings, where each
 * doubled quote stands for one quote character, so any edit to the JSON must keep quotes doubled.
 * TestNormalModel describes a three-reel machine with line payouts and a FREESPIN bonus_count rule
 * that names "caesar_free". TestFreeModel is a FREE machine of the same theme whose middle reel
 * holds only the caesar symbol and which has no bonus rule. Nothing in the class parses or checks
 * the text.
 */
namespace Wellezo.Poker.Slots.Common.Model
{
	/// <summary>
	/// Static class made only of const strings, so the text is embedded wherever it is referenced.
	/// Both documents share one layout: themeName, machineType, betIncrements 1 to 10, winStates
	/// (epic_win with multiplier 20, big_win with 10, then five_of_a_kind and win), a symbols map
	/// from group keys to lists of variants, reels, payLines and rules. Within the symbols map,
	/// caesar has wildType BASIC and height 3. Each multiplier variant gives its factor: the seven,
	/// tripleBar and singleBar variants use 2, and doubleBarMult3 uses 3.
	/// </summary>
	public static class TestSlotMachineModels
	{
		/// <summary>
		/// Three reels, each with height 3 and a 38-entry strip that alternates a symbol with
		/// blank. The first and third reels are identical; the middle reel has no multiplier
		/// variants and is the only reel with Bonus variants, which carry bonusType FREESPIN. Reel
		/// entries use symbolName values, but rule entries use group keys such as seven or
		/// singleBar, so a new symbol must appear under both. Each of the nine payLines lists one
		/// index from each of 0–2, 3–5 and 6–8. Payout and freespin tables use string keys and
		/// string values; for example, caesarGameLogo maps "3" to "250".
		/// </summary>
		public const string TestNormalModel =
@"{
  ""themeName"": ""caesar"",
  ""machineType"": ""NORMAL"",
  ""betIncrements"": [
    1,
    2,
    3,
    4,
    5,
    6,
    7,
    8,
    9,
    10
  ],
  ""winStates"": [
    {
      ""type"": ""epic_win"",
      ""multiplier"": 20
    },
    {
      ""type"": ""big_win"",
      ""multiplier"": 10
    },
    {
      ""type"": ""five_of_a_kind""
    },
    {
      ""type"": ""win""
    }
  ],
  ""symbols"": {
    ""caesar"": [
      {
        ""symbolName"": ""caesar"",
        ""wildType"": ""BASIC"",
        ""height"": 3
      }
    ],
    ""caesarGameLogo"": [
      {
        ""symbolName"": ""caesarGameLogo""
      }
    ],
    ""seven"": [
      {
        ""symbolName"": ""sevenBasic""
      },
      {
        ""symbolName"": ""sevenMult2"",
        ""multiplier"": 2
      },
      {
        ""symbolName"": ""sevenBonus"",
        ""bonusType"": ""FREESPIN""
      }
    ],
    ""tripleBar"": [
      {
        ""symbolName"": ""tripleBarBasic""
      },
      {
        ""symbolName"": ""tripleBarMult2"",
        ""multiplier"": 2
      },
      {
        ""symbolName"": ""tripleBarBonus"",
        ""bonusType"": ""FREESPIN""
      }
    ],
    ""doubleBar"": [
      {
        ""symbolName"": ""doubleBarBasic""
      },
      {
        ""symbolName"": ""doubleBarMult3"",
        ""multiplier"": 3
      },
      {
        ""symbolName"": ""doubleBarBonus"",
        ""bonusType"": ""FREESPIN""
      }
    ],
    ""singleBar"": [
      {
        ""symbolName"": ""singleBarBasic""
      },
      {
        ""symbolName"": ""singleBarMult2"",
        ""multiplier"": 2
      },
      {
        ""symbolName"": ""singleBarBonus"",
        ""bonusType"": ""FREESPIN""
      }
    ],
    ""blank"": [
      {
        ""symbolName"": ""blank""
      }
    ]
  },
  ""reels"": [
    {
      ""height"": 3,
      ""symbols"": [
        ""singleBarMult2"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""tripleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""caesar"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""doubleBarMult3"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarMult2"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""sevenMult2"",
        ""blank"",
        ""doubleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""tripleBarMult2"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""sevenMult2"",
        ""blank""
      ]
    },
    {
      ""height"": 3,
      ""symbols"": [
        ""singleBarBasic"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""tripleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""caesar"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""doubleBarBonus"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBonus"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""sevenBonus"",
        ""blank"",
        ""doubleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""tripleBarBonus"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""sevenBasic"",
        ""blank""
      ]
    },
    {
      ""height"": 3,
      ""symbols"": [
        ""singleBarMult2"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""tripleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""caesar"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""doubleBarMult3"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarMult2"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""sevenMult2"",
        ""blank"",
        ""doubleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""tripleBarMult2"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""sevenMult2"",
        ""blank""
      ]
    }
  ],
  ""payLines"": [
    [
      1,
      4,
      7
    ],
    [
      0,
      3,
      6
    ],
    [
      2,
      5,
      8
    ],
    [
      0,
      4,
      8
    ],
    [
      2,
      4,
      6
    ],
    [
      0,
      4,
      6
    ],
    [
      2,
      4,
      8
    ],
    [
      1,
      3,
      7
    ],
    [
      1,
      5,
      7
    ]
  ],
  ""rules"": [
    {
      ""type"": ""line"",
      ""entries"": [
        {
          ""type"": ""payout"",
          ""symbolId"": ""singleBar"",
          ""symbolPayout"": {
            ""3"": ""2"",
            ""4"": ""3""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""doubleBar"",
          ""symbolPayout"": {
            ""3"": ""2""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""tripleBar"",
          ""symbolPayout"": {
            ""3"": ""3""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""seven"",
          ""symbolPayout"": {
            ""3"": ""5""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""caesar"",
          ""symbolPayout"": {
            ""3"": ""10""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""caesarGameLogo"",
          ""symbolPayout"": {
            ""3"": ""250""
          }
        }
      ]
    },
    {
      ""type"": ""bonus_count"",
      ""bonusType"": ""FREESPIN"",
      ""entries"": [
        {
          ""type"": ""freespin_bonus"",
          ""bonusMachineName"": ""caesar_free"",
          ""freespins"": {
            ""3"": ""5""
          }
        }
      ]
    }
  ]
}";

		/// <summary>
		/// Same layout as TestNormalModel, with machineType FREE, and the text starts with a line
		/// break before the opening brace, which JSON treats as whitespace. The caesar symbol adds
		/// lockType SYMBOL, and the middle reel's strip is the single entry caesar. The outer reels
		/// put caesarGameLogo and doubleBarBasic where the normal model has caesar and
		/// doubleBarMult3, and no reel lists a Bonus variant, although the symbols map still
		/// defines them. The rules keep only line payouts, with singleBar reduced to a single "3"
		/// entry, and there is no bonus_count rule.
		/// </summary>
		public const string TestFreeModel =
@"
{
  ""themeName"": ""caesar"",
  ""machineType"": ""FREE"",
  ""betIncrements"": [
    1,
    2,
    3,
    4,
    5,
    6,
    7,
    8,
    9,
    10
  ],
  ""winStates"": [
    {
      ""type"": ""epic_win"",
      ""multiplier"": 20
    },
    {
      ""type"": ""big_win"",
      ""multiplier"": 10
    },
    {
      ""type"": ""five_of_a_kind""
    },
    {
      ""type"": ""win""
    }
  ],
  ""symbols"": {
    ""caesar"": [
      {
        ""symbolName"": ""caesar"",
        ""wildType"": ""BASIC"",
        ""lockType"": ""SYMBOL"",
        ""height"": 3
      }
    ],
    ""caesarGameLogo"": [
      {
        ""symbolName"": ""caesarGameLogo""
      }
    ],
    ""seven"": [
      {
        ""symbolName"": ""sevenBasic""
      },
      {
        ""symbolName"": ""sevenMult2"",
        ""multiplier"": 2
      },
      {
        ""symbolName"": ""sevenBonus"",
        ""bonusType"": ""FREESPIN""
      }
    ],
    ""tripleBar"": [
      {
        ""symbolName"": ""tripleBarBasic""
      },
      {
        ""symbolName"": ""tripleBarMult2"",
        ""multiplier"": 2
      },
      {
        ""symbolName"": ""tripleBarBonus"",
        ""bonusType"": ""FREESPIN""
      }
    ],
    ""doubleBar"": [
      {
        ""symbolName"": ""doubleBarBasic""
      },
      {
        ""symbolName"": ""doubleBarMult3"",
        ""multiplier"": 3
      },
      {
        ""symbolName"": ""doubleBarBonus"",
        ""bonusType"": ""FREESPIN""
      }
    ],
    ""singleBar"": [
      {
        ""symbolName"": ""singleBarBasic""
      },
      {
        ""symbolName"": ""singleBarMult2"",
        ""multiplier"": 2
      },
      {
        ""symbolName"": ""singleBarBonus"",
        ""bonusType"": ""FREESPIN""
      }
    ],
    ""blank"": [
      {
        ""symbolName"": ""blank""
      }
    ]
  },
  ""reels"": [
    {
      ""height"": 3,
      ""symbols"": [
        ""singleBarMult2"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""tripleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""doubleBarBasic"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarMult2"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""sevenMult2"",
        ""blank"",
        ""doubleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""tripleBarMult2"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""sevenMult2"",
        ""blank""
      ]
    },
    {
      ""height"": 3,
      ""symbols"": [
        ""caesar""
      ]
    },
    {
      ""height"": 3,
      ""symbols"": [
        ""singleBarMult2"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""tripleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""doubleBarBasic"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarMult2"",
        ""blank"",
        ""caesarGameLogo"",
        ""blank"",
        ""sevenMult2"",
        ""blank"",
        ""doubleBarBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""tripleBarMult2"",
        ""blank"",
        ""sevenBasic"",
        ""blank"",
        ""singleBarBasic"",
        ""blank"",
        ""sevenMult2"",
        ""blank""
      ]
    }
  ],
  ""payLines"": [
    [
      1,
      4,
      7
    ],
    [
      0,
      3,
      6
    ],
    [
      2,
      5,
      8
    ],
    [
      0,
      4,
      8
    ],
    [
      2,
      4,
      6
    ],
    [
      0,
      4,
      6
    ],
    [
      2,
      4,
      8
    ],
    [
      1,
      3,
      7
    ],
    [
      1,
      5,
      7
    ]
  ],
  ""rules"": [
    {
      ""type"": ""line"",
      ""entries"": [
        {
          ""type"": ""payout"",
          ""symbolId"": ""singleBar"",
          ""symbolPayout"": {
            ""3"": ""2""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""doubleBar"",
          ""symbolPayout"": {
            ""3"": ""2""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""tripleBar"",
          ""symbolPayout"": {
            ""3"": ""3""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""seven"",
          ""symbolPayout"": {
            ""3"": ""5""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""caesar"",
          ""symbolPayout"": {
            ""3"": ""10""
          }
        },
        {
          ""type"": ""payout"",
          ""symbolId"": ""caesarGameLogo"",
          ""symbolPayout"": {
            ""3"": ""250""
          }
        }
      ]
    }
  ]
}";
	}
}
