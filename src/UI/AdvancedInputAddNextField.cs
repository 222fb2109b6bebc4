/*
 * Makes an AdvancedInputField's next-field link skip fields that aren't interactable or are
 * inactive. Start walks the configured next chain first. If nothing usable turns up, it takes the
 * next active sibling under the same parent. When that sibling has this component, it walks from
 * that sibling's field.
 */
using AdvancedInputFieldPlugin;
using UnityEngine;

namespace UI
{
    public class AdvancedInputAddNextField : MonoBehaviour
    {
        [SerializeField] private AdvancedInputField inputField;

        private void Start()
        {
            if (HasNextInteractable(inputField.NextInputField))
                return;

            Transform fieldObject = FindParentObject(transform);

            Transform nextSelectableField = GetNextEnabledElement(transform.GetSiblingIndex(), fieldObject);
            if(!nextSelectableField) return;

            if (nextSelectableField.TryGetComponent<AdvancedInputAddNextField>(out AdvancedInputAddNextField selectable))
                HasNextInteractable(selectable.inputField);
        }

        /// <summary>
        /// Walks the chain of next input fields looking for one that's interactable;
        /// if there's one we set it as the next input field.
        /// </summary>
        /// <returns>True/False </returns>
        bool HasNextInteractable(AdvancedInputField inputField)
        {
            // The parameter hides the field, so this.inputField is the one being rewired. Example:
            // in chain A (inactive) → B (interactable, active), B becomes next and the method
            // returns true. A null start skips the loop.
            for (var next = inputField; next; next = next.NextInputField)
            {
                if(!next.interactable ) continue;
                if(!next.gameObject.activeSelf) continue;
                
                this.inputField.NextInputField = next;
                
                return true;    
            }
            
            // When no usable field is found, the link is cleared rather than left pointing at an
            // unusable field.
            this.inputField.NextInputField = null;
            return false;
        }

        /// <summary>
        /// Finds the inputfield parent object
        /// </summary>
        private static Transform FindParentObject(Transform child)
        {
            if (child.transform.parent == null)
                return child;

            return child.transform.parent;
        }

        private static Transform GetNextEnabledElement(int myIndex, Transform parent)
        {
            // IsNotLastChild keeps myIndex + 1 below childCount. Example: at index 2 of 5
            // children, with child 3 inactive and child 4 active, child 4 is returned. Starting
            // from the last child returns null.
            for (; IsNotLastChild(myIndex, parent); myIndex++)
            {
                Transform nextSiblingTransform = parent.GetChild(myIndex + 1);
                if(!nextSiblingTransform.gameObject.activeSelf) continue;

                return nextSiblingTransform;
            }
            return null;
        }

        private static bool IsNotLastChild(int myIndex, Transform parent)
        {
            bool isNotLastChild;
            isNotLastChild = myIndex < parent.childCount - 1;
            return isNotLastChild;
        }
    }
}
