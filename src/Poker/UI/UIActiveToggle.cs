using System.Collections.Generic;

using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Poker.Commands;

namespace Wellezo.Poker.UI {
  /// <summary>
  /// Simple script to toggle objects when the parent is set to be active or not.
  /// Useful for table chat when the user needs to be disappear from view (as 2D GameObjects, which UIPanels can't do).
  /// </summary>
  public class UIActiveToggle : Behavior {
    [SerializeField]
    private GameObject[] objectsToDisable;

    [SerializeField]
    private bool disableColliders = true;

    /// <summary>
    /// Every operation done since the last Enable, in the order it ran. Enable undoes them all and
    /// starts a new list.
    /// </summary>
    private List<ReversibleOperation> toggleOperations = new List<ReversibleOperation>();

    /// <summary>
    /// Undo the toggle operations.
    /// </summary>
    public void OnDestroy() {
      // Undoing here restores colliders and shaders on objects that outlive this component.
      Enable();
    }

    /// <summary>
    /// Disable the UI - this will disable colliders and change the texture shader.
    /// </summary>
    public void Disable() {
      // The grayscale swap always happens. Colliders are turned off only when disableColliders is
      // set.
      if (this.disableColliders) {
        foreach (GameObject objectToToggle in this.objectsToDisable) {
          this.RunOperationForDisablingCollider(objectToToggle.GetComponent<Collider>());
          this.RunOperationForChangingShader(objectToToggle.GetComponent<UITexture>());
        }
      } else {
        foreach (GameObject objectToToggle in this.objectsToDisable) {
          this.RunOperationForChangingShader(objectToToggle.GetComponent<UITexture>());
        }
      }
    }

    /// <summary>
    /// Re-enable the UI.
    /// </summary>
    public void Enable() {
      foreach (ReversibleOperation operation in this.toggleOperations) {
        operation.Undo();
      }

      this.toggleOperations = new List<ReversibleOperation>();
    }

    private void RunOperationForDisablingCollider(Collider collider) {
      // Objects without a Collider or UITexture are skipped and leave nothing to undo.
      if (collider == null) {
        return;
      }

      this.RunAndSaveOperation(new DisableCollider(collider));
    }

    private void RunOperationForChangingShader(UITexture texture) {
      if (texture == null) {
        return;
      }

      this.RunAndSaveOperation(new SwapToGrayscaleShader(texture));
    }

    private void RunAndSaveOperation(ReversibleOperation operation) {
      // Recording happens before Do, so Enable also undoes an operation whose Do threw partway.
      this.toggleOperations.Add(operation);
      operation.Do();
    }
  }
}
