/*
 * Renders one playing card from layered NGUI sprites (back, shade, background, corner rank and
 * suit, large pip or face art, glow) and plays its flip and highlight animations. Awake records
 * each layer's depth relative to the back sprite, so SetStartingDepth can move the whole card to a
 * new depth and keep its layering. SetCard picks the corner suit and rank sprites and then either
 * a large suit pip or a face picture, flips cardFrontToggle between those two layouts, and resets
 * glow and alpha. currentState tracks face up or down as set by the flip calls and starts as
 * Unknown. Sprite names come from SpriteName member names.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.Poker;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Poker.UI {
  public class CardSprite : Behavior {

    private const string CardFlipAnimationName = "CardFlip";
    private const string CardFlipHorizontalAnimationName = "CardFlipHorizontal";
    private const string ReverseCardFlipAnimationName = "CardFlipReverse";
    private const string CornerSuitDanceAnimationName = "Corner";
    private const string CornerRankDanceAnimationName = "Rank";
    private const string FaceDanceAnimationName = "Front";

    public int numDepths = 5;

    // The distance in depth between each sprite and the main card.
    [RequireField]
    [SerializeField]
    private UISprite cardShadeObject;
    /// <summary>
    /// Set in Awake as the shade sprite's depth minus the back sprite's; each of the other
    /// DepthDelta fields holds the same offset for its own sprite.
    /// </summary>
    private int cardShadeObjectDepthDelta;
    [RequireField]
    [SerializeField]
    private UISprite cardBackSprite;
    /// <summary>
    /// Switched only through SetCardGlow, which ignores calls until a card has been set.
    /// </summary>
    [RequireField]
    [SerializeField]
    private GameObject cardGlow;
    [RequireField]
    [SerializeField]
    private UISprite largeBackgroundObject;
    private int largeBackgroundObjectDepthDelta;
    [RequireField]
    [SerializeField]
    private UISprite cornerRankObject;
    private int cornerRankObjectDepthDelta;
    [RequireField]
    [SerializeField]
    private UISprite cornerSuitObject;
    private int cornerSuitObjectDepthDelta;
    [RequireField]
    [SerializeField]
    private UISprite largeBasicObject;
    private int largeBasicObjectDepthDelta;
    [SerializeField]
    [RequireField]
    private UISprite largeFaceObject;
    private int largeFaceObjectDepthDelta;
    [RequireField]
    [SerializeField]
    private ToggleObjects cardFrontToggle;
    /// <summary>
    /// The alpha of this color and blackColor is ignored, because SetSprite forces alpha to 1.
    /// </summary>
    [SerializeField]
    private Color redColor;
    [SerializeField]
    private Color blackColor;
    [SerializeField]
    [RequireField]
    private Animation animationComponent;

    /// <summary>
    /// Null until SetCard runs; SetCardGlow checks it.
    /// </summary>
    public SmartfoxCard cardDefinition { get; private set; }

    /// <summary>
    /// The back sprite's depth is the base that all layer offsets are measured from.
    /// </summary>
    public int startingDepth {
      get {
        return this.cardBackSprite.depth;
      }
    }

    /// <summary>
    /// Set when a flip starts, not when it ends, so it can read FaceUp while the animation is still
    /// playing.
    /// </summary>
    public CardSprite.State currentState { get; private set; }

    public bool isFaceUp {
      get {
        return CardSprite.State.FaceUp == this.currentState;
      }
    }

    public bool isFaceDown {
      get {
        return CardSprite.State.FaceDown == this.currentState;
      }
    }

    /// <summary>
    /// Only the three flip clips are checked here; the dance clips are not checked.
    /// </summary>
    private void Awake() {
      this.currentState = CardSprite.State.Unknown;
      Behavior.AssertTrue(this.animationComponent["CardFlip"] != null, "this.animation[{0}] was null", "CardFlip", "cards", "table");
      Behavior.AssertTrue(this.animationComponent["CardFlipHorizontal"] != null, "this.animation[{0}] was null", "CardFlipHorizontal", "cards", "table");
      Behavior.AssertTrue(this.animationComponent["CardFlipReverse"] != null, "this.animation[{0}] was null", "CardFlipReverse", "cards", "table");
      // Offsets must be measured before any depth changes. For example, back 10 and shade 16 give
      // a delta of 6, so SetStartingDepth(30) later puts the shade at 36.
      this.largeBackgroundObjectDepthDelta = this.largeBackgroundObject.depth - this.startingDepth;
      this.cardShadeObjectDepthDelta = this.cardShadeObject.depth - this.startingDepth;
      this.largeFaceObjectDepthDelta = this.largeFaceObject.depth - this.startingDepth;
      this.largeBasicObjectDepthDelta = this.largeBasicObject.depth - this.startingDepth;
      this.cornerRankObjectDepthDelta = this.cornerRankObject.depth - this.startingDepth;
      this.cornerSuitObjectDepthDelta = this.cornerSuitObject.depth - this.startingDepth;
      // Called with the current base depth, so it only reapplies the offsets just measured.
      this.SetStartingDepth(this.startingDepth);
    }

    /// <summary>
    /// The shade starts fully transparent, while every other layer is opaque.
    /// </summary>
    public void ResetAlpha() {
      this.SetAlpha(this.cornerSuitObject, 1f);
      this.SetAlpha(this.largeBackgroundObject, 1f);
      this.SetAlpha(this.cornerRankObject, 1f);
      this.SetAlpha(this.largeBasicObject, 1f);
      this.SetAlpha(this.largeFaceObject, 1f);
      this.SetAlpha(this.cardBackSprite, 1f);
      this.SetAlpha(this.cardShadeObject, 0.0f);
    }

    /// <summary>
    /// Makes the shade half opaque over the card; UndimCard and ResetAlpha return it to 0.
    /// </summary>
    public void DimCard() {
      this.SetAlpha(this.cardShadeObject, 0.5f);
    }

    public void UndimCard() {
      this.SetAlpha(this.cardShadeObject, 0.0f);
    }

    /// <summary>
    /// Color is a struct, so the value is read, changed and written back; changing sprite.color.a
    /// directly would not compile.
    /// </summary>
    private void SetAlpha(UISprite sprite, float alpha) {
      Color color = sprite.color;
      color.a = alpha;
      sprite.color = color;
    }

    /// <summary>
    /// Both large sprites are hidden first, so only the one SetRank picks is shown again through
    /// SetSprite. An Unknown suit matches no case, which leaves the corner sprites as they were and
    /// both large sprites hidden.
    /// </summary>
    public void SetCard(SmartfoxCard cardDefinition) {
      this.largeBasicObject.gameObject.SetActive(false);
      this.largeFaceObject.gameObject.SetActive(false);
      switch (cardDefinition.suit) {
        case Card.Suit.Diamonds:
          this.SetSprite(this.cornerSuitObject, CardSprite.SpriteName.CornerDiamond, this.redColor);
          this.SetRank(cardDefinition, true);
          break;
        case Card.Suit.Hearts:
          this.SetSprite(this.cornerSuitObject, CardSprite.SpriteName.CornerHeart, this.redColor);
          this.SetRank(cardDefinition, true);
          break;
        case Card.Suit.Clubs:
          this.SetSprite(this.cornerSuitObject, CardSprite.SpriteName.CornerClub, this.blackColor);
          this.SetRank(cardDefinition, false);
          break;
        case Card.Suit.Spades:
          this.SetSprite(this.cornerSuitObject, CardSprite.SpriteName.CornerSpade, this.blackColor);
          this.SetRank(cardDefinition, false);
          break;
      }
      // Assigned before ResetCardEffects, because SetCardGlow does nothing while cardDefinition is
      // null and the glow would otherwise stay on.
      this.cardDefinition = cardDefinition;
      this.ResetCardEffects();
    }

    /// <summary>
    /// Back sprite takes the given depth and every other layer keeps its Awake offset from it.
    /// </summary>
    public void SetStartingDepth(int startingCardDepth) {
      this.cardBackSprite.depth = startingCardDepth;
      this.largeBackgroundObject.depth = this.largeBackgroundObjectDepthDelta + startingCardDepth;
      this.cardShadeObject.depth = this.cardShadeObjectDepthDelta + startingCardDepth;
      this.largeFaceObject.depth = this.largeFaceObjectDepthDelta + startingCardDepth;
      this.largeBasicObject.depth = this.largeBasicObjectDepthDelta + startingCardDepth;
      this.cornerRankObject.depth = this.cornerRankObjectDepthDelta + startingCardDepth;
      this.cornerSuitObject.depth = this.cornerSuitObjectDepthDelta + startingCardDepth;
    }

    /// <summary>
    /// Blend fades the clip in without stopping other playing clips, so the rank dance can run
    /// alongside the suit dance.
    /// </summary>
    public void PlayRankDance() {
      this.animationComponent.Blend("Rank");
    }

    public bool IsPlayingRankDance() {
      return this.animationComponent.IsPlaying("Rank");
    }

    /// <summary>
    /// Each dance clip is rewound to its first frame before being stopped, so the sprites return to
    /// their rest pose; the flip clips are not touched.
    /// </summary>
    public void StopAnimations() {
      this.animationComponent.Rewind("Rank");
      this.animationComponent.Rewind("Corner");
      this.animationComponent.Rewind("Front");
      this.animationComponent.Stop("Rank");
      this.animationComponent.Stop("Corner");
      this.animationComponent.Stop("Front");
    }

    public void PlaySuitDance() {
      this.animationComponent.Blend("Corner");
    }

    public bool IsPlayingSuitDance() {
      return this.animationComponent.IsPlaying("Corner");
    }

    public void ResetCardEffects() {
      this.SetCardGlow(false);
      this.ResetAlpha();
    }

    public void SetCardGlow(bool isOn) {
      if (!(this.cardDefinition != null))
        return;
      this.cardGlow.SetActive(isOn);
    }

    /// <summary>
    /// Does nothing, and leaves currentState unchanged, when the object is inactive or has no
    /// Animation.
    /// </summary>
    public void PlayCardFlipAnimation(bool useNewCardFlipAnimation) {
      if (!this.gameObject.activeSelf || !(this.animationComponent != null))
        return;
      this.animationComponent.Play(!useNewCardFlipAnimation ? "CardFlip" : "CardFlipHorizontal");
      this.currentState = CardSprite.State.FaceUp;
    }

    public void PlayCardFlipReverseAnimation() {
      if (!this.gameObject.activeSelf || !(this.animationComponent != null))
        return;
      this.animationComponent.Play("CardFlipReverse");
      this.currentState = CardSprite.State.FaceDown;
    }

    public bool IsPlayingCardFlipReverse() {
      return this.animationComponent.IsPlaying("CardFlipReverse");
    }

    /// <summary>
    /// Length in seconds of the reverse flip clip, for callers that wait for it to end.
    /// </summary>
    public float CardFlipReverseDuration() {
      return this.animationComponent["CardFlipReverse"].length;
    }

    /// <summary>
    /// Clears the rotation at once without an animation; only the rotation is reset, and the
    /// sprites are left as they are.
    /// </summary>
    public void ResetCardToFaceDown() {
      this.gameObject.transform.localEulerAngles = Vector3.zero;
      this.currentState = CardSprite.State.FaceDown;
    }

    /// <summary>
    /// Setting normalizedTime to 1 before Play makes the flip start at its last frame, so the card
    /// shows face up with no visible animation.
    /// </summary>
    public void SetCardToFaceUp() {
      this.animationComponent["CardFlip"].normalizedTime = 1f;
      this.animationComponent.Play("CardFlip");
      this.currentState = CardSprite.State.FaceUp;
    }

    /// <summary>
    /// Twos through tens and aces get a large suit pip; jacks, queens and kings get face art. A
    /// rank outside these cases leaves the corner rank unchanged and no large sprite shown.
    /// </summary>
    private void SetRank(SmartfoxCard cardDefinition, bool isRed) {
      switch (cardDefinition.rank) {
        case Card.Rank.Two:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Two, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
        case Card.Rank.Three:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Three, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
        case Card.Rank.Four:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Four, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
        case Card.Rank.Five:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Five, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
        case Card.Rank.Six:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Six, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
        case Card.Rank.Seven:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Seven, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
        case Card.Rank.Eight:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Eight, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
        case Card.Rank.Nine:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Nine, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
        case Card.Rank.Ten:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Ten, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
        case Card.Rank.Jack:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Jack, isRed);
          this.SetJackSprite(cardDefinition);
          break;
        case Card.Rank.Queen:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Queen, isRed);
          this.SetQueenSprite(cardDefinition);
          break;
        case Card.Rank.King:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.King, isRed);
          this.SetKingSprite(cardDefinition);
          break;
        case Card.Rank.Ace:
          this.SetColorSprite(this.cornerRankObject, CardSprite.SpriteName.Ace, isRed);
          this.SetLargeSuitSprite(cardDefinition);
          break;
      }
    }

    private void SetLargeSuitSprite(SmartfoxCard cardDefinition) {
      // Switches away from the face layout only if it is active, so a repeated call does not flip
      // it back.
      if (cardDefinition.suit != Card.Suit.Unknown && this.cardFrontToggle.IsActivated())
        this.cardFrontToggle.Toggle();
      switch (cardDefinition.suit) {
        case Card.Suit.Diamonds:
          this.SetSprite(this.largeBasicObject, CardSprite.SpriteName.LargeDiamond, this.redColor);
          break;
        case Card.Suit.Hearts:
          this.SetSprite(this.largeBasicObject, CardSprite.SpriteName.LargeHeart, this.redColor);
          break;
        case Card.Suit.Clubs:
          this.SetSprite(this.largeBasicObject, CardSprite.SpriteName.LargeClub, this.blackColor);
          break;
        case Card.Suit.Spades:
          this.SetSprite(this.largeBasicObject, CardSprite.SpriteName.LargeSpade, this.blackColor);
          break;
      }
    }

    private void SetJackSprite(SmartfoxCard cardDefinition) {
      // Switches to the face layout only if it is not already active. Face art is drawn in white,
      // so its own colors are not tinted.
      if (cardDefinition.suit != Card.Suit.Unknown && !this.cardFrontToggle.IsActivated())
        this.cardFrontToggle.Toggle();
      switch (cardDefinition.suit) {
        case Card.Suit.Diamonds:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.JackOfDiamonds, Color.white);
          break;
        case Card.Suit.Hearts:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.JackOfHearts, Color.white);
          break;
        case Card.Suit.Clubs:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.JackOfClubs, Color.white);
          break;
        case Card.Suit.Spades:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.JackOfSpades, Color.white);
          break;
      }
    }

    private void SetQueenSprite(SmartfoxCard cardDefinition) {
      if (cardDefinition.suit != Card.Suit.Unknown && !this.cardFrontToggle.IsActivated())
        this.cardFrontToggle.Toggle();
      switch (cardDefinition.suit) {
        case Card.Suit.Diamonds:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.QueenOfDiamonds, Color.white);
          break;
        case Card.Suit.Hearts:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.QueenOfHearts, Color.white);
          break;
        case Card.Suit.Clubs:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.QueenOfClubs, Color.white);
          break;
        case Card.Suit.Spades:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.QueenOfSpades, Color.white);
          break;
      }
    }

    private void SetKingSprite(SmartfoxCard cardDefinition) {
      if (cardDefinition.suit != Card.Suit.Unknown && !this.cardFrontToggle.IsActivated())
        this.cardFrontToggle.Toggle();
      switch (cardDefinition.suit) {
        case Card.Suit.Diamonds:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.KingOfDiamonds, Color.white);
          break;
        case Card.Suit.Hearts:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.KingOfHearts, Color.white);
          break;
        case Card.Suit.Clubs:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.KingOfClubs, Color.white);
          break;
        case Card.Suit.Spades:
          this.SetSprite(this.largeFaceObject, CardSprite.SpriteName.KingOfSpades, Color.white);
          break;
      }
    }

    /// <summary>
    /// The suit's color decides the rank color; red is used for diamonds and hearts.
    /// </summary>
    private void SetColorSprite(UISprite sprite, CardSprite.SpriteName spriteName, bool isRed) {
      if (isRed)
        this.SetSprite(sprite, spriteName, this.redColor);
      else
        this.SetSprite(sprite, spriteName, this.blackColor);
    }

    /// <summary>
    /// Activates the sprite as well, which is how SetCard's hidden large sprites come back.
    /// </summary>
    private void SetSprite(UISprite sprite, CardSprite.SpriteName spriteName, Color spriteColor) {
      sprite.gameObject.SetActive(true);
      // The enum member's name is used as the sprite's name, so renaming a member changes which
      // sprite is shown.
      sprite.spriteName = Enum.GetName(typeof (CardSprite.SpriteName), spriteName);
      spriteColor.a = 1f;
      sprite.color = spriteColor;
    }

    private enum SpriteName {
      CornerClub,
      CornerDiamond,
      CornerHeart,
      CornerSpade,
      LargeClub,
      LargeDiamond,
      LargeHeart,
      LargeSpade,
      JackOfClubs,
      JackOfDiamonds,
      JackOfHearts,
      JackOfSpades,
      QueenOfClubs,
      QueenOfDiamonds,
      QueenOfHearts,
      QueenOfSpades,
      KingOfClubs,
      KingOfDiamonds,
      KingOfHearts,
      KingOfSpades,
      AceOfClubs,
      AceOfDiamonds,
      AceOfHearts,
      AceOfSpades,
      One,
      Two,
      Three,
      Four,
      Five,
      Six,
      Seven,
      Eight,
      Nine,
      Ten,
      Jack,
      Queen,
      King,
      Ace,
    }

    public enum State {
      Unknown,
      FaceUp,
      FaceDown,
    }
  }
}
