/*
 * A table row that shows a name and value cells filled either from a record or from a JSON node.
 * Rows nest through SetChild, and Init moves the row to a stored sibling position before
 * initializing its accordion. TryHighlight tints rows by sibling parity, and Update keeps the
 * label strip horizontally aligned with a transform handed in through FixLabel.
 */
using SimpleJSON;
using API;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class SummaryCanvasRow : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text userName;

        [SerializeField]
        private TMP_Text[] _labels;

        [SpaceAttribute(10)]
        [SerializeField]
        private Image highlight;

        [SerializeField]
        private Image bgColor, _labelBgColor;
        
        [SerializeField]
        private Button btton;

        [SerializeField]
        private AccordeonElement accordeon;

        [SerializeField]
        private RectTransform _labelHolder, _dummyHolder;
        [SerializeField]
        private float _holderOffset;

        [SerializeField]
        private RectTransform[] _holders;

        private int _siblingIndex;

        private void Update()
        {
            if (_dummyHolder != null)
            {
                // Only x follows the dummy plus the offset; y is kept and z is forced to 0.
                _labelHolder.transform.position = new Vector3(_dummyHolder.transform.position.x + _holderOffset, _labelHolder.transform.position.y, 0);
            }
        }

        public void SetColor(Color newColor)
        {
            bgColor.color = newColor;
            _labelBgColor.color = newColor;
        }

        public void FixLabel(RectTransform newTransform)
        {
            _dummyHolder = newTransform;
        }

        /// <summary>
        /// A siblingIndex of -1 falls back to the record's ParamSelf as the target position. Cells
        /// fill in enumeration order, and holders from paramsNo onward are hidden, e.g. paramsNo 3
        /// with 5 labels hides holders 3 and 4; hiding happens only when the record has values. The
        /// button stays disabled until a child is attached.
        /// </summary>
        public void SetData(RecordData recordData, int paramsNo, int siblingIndex = -1)
        {
            userName.text = recordData.ParamName;
            _siblingIndex = siblingIndex == -1? recordData.ParamSelf : siblingIndex;

            if (recordData.Values.Count > 0)
            {
                int i =0;
                foreach(var v in recordData.Values.Values)
                {
                    _labels[i].text = v.Value;
                    i++;
                }
                if(paramsNo < _labels.Length)
                {
                    for(int i2 = paramsNo; i2 < _labels.Length; i2++)
                    {
                        _holders[i2].gameObject.SetActive(false);
                    }
                }
            }

            btton.enabled = false;
        }

        public void SetData(JSONNode dataNodeValue, int paramsNo)
        {
            if (dataNodeValue.HasKey("PARAM_Name"))
            {
                userName.text = dataNodeValue["PARAM_Name"].Value;
            }
            // A missing PARAM_self key gives -1, which makes Init leave the row where it is.
            if (dataNodeValue.HasKey("PARAM_self"))
            {
                _siblingIndex = dataNodeValue["PARAM_self"].AsInt;
            }
            else
            {
                _siblingIndex = -1;
            }

            if (dataNodeValue.HasKey("values"))
            {
                int i =0;
                foreach(var v in dataNodeValue["values"].AsArray)
                {
                    _labels[i].text = v.Value["value"].Value;
                    i++;
                }
                if(paramsNo < _labels.Length)
                {
                    for(int i2 = paramsNo; i2 < _labels.Length; i2++)
                    {
                        _holders[i2].gameObject.SetActive(false);
                    }
                }
            }

            btton.enabled = false;
        }

        public void Higlight()
        {
            // Each call moves the highlight 6% of the way toward white, so repeated calls brighten
            // it further; the label background copies the result.
            highlight.color = Color.Lerp(highlight.color, Color.white, 0.06f);
            _labelBgColor.color = highlight.color;
        }
        
        public void SetChild(SummaryCanvasRow newRow)
        {
            // The row's button is only enabled once a child row is parented under it.
            btton.enabled = true;
            newRow.transform.SetParent(transform);
        }

        public void Init()
        {
            if (_siblingIndex >= 0)
            {
                // The stored index is clamped to the last child, then shifted by one, e.g. stored
                // 2 among 5 children gives position 3.
                int childCount = transform.parent.childCount - 1;
                int newChild = Mathf.Clamp(_siblingIndex, 0, childCount) + 1;
                transform.SetSiblingIndex(newChild);
            }

            accordeon.Init();
        }

        public void TryHighlight(int i = 0)
        {
            // With i 0 even-indexed rows are highlighted, with i 1 odd ones, and i 1 also
            // collapses the accordion's children.
            if(transform.GetSiblingIndex() % 2 == i)
            {
                Higlight();
            }

            if(i == 1)
            {
                accordeon.CollapseChilds();
            }
        }
    }
}
