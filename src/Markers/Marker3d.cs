/*
 * Shows one map pin for a SysalinMarker and lets the user move it by press, hold and drag. SetData
 * chooses the pin type, which may be replaced by a sub-disposition, and sets the block flag. It
 * then sets the label, calls UpdateBgOutline for the background, and styles the icon and tint.
 * BeginDrag scales the pin up, records the pointer offset and locks it. ActivateDrag, run when
 * that tween ends, either cancels or calls Activate, which allows OnDrag to move the pin.
 * OnPointerUp settles a locked pin and commits its coordinates through MarkerSpawner. The static
 * PointerOverMarker field is shared by all markers and records the last one pressed.
 */
namespace Markers {
using Core;
using DG.Tweening;
using System;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using API;

public class Marker3d : Marker3dBaseGeneric<SysalinMarker>, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler, IDragHandler
{
    [SerializeField] private TextMeshProUGUI label;
    [SerializeField] private Image image;
    [SerializeField] private Image spriteIcon;
    [SerializeField] private Image bgImage;
    [SerializeField, Range(0f, 1f)] protected float bgTransparancy = 0.8f;

    [SerializeField] private Sprite bgImageBlock;
    [SerializeField] private Sprite bgIconBlock;
    [SerializeField] private Sprite undIconBlock;

    public Button button;

    /// <summary>
    /// Set on pointer down and cleared on pointer exit, or on pointer up when DropPinOnTap is on.
    /// ActivateDrag reads it to check that the press is still over a marker.
    /// </summary>
    public static Marker3d PointerOverMarker;
    public static bool IsPointerOverMarker => PointerOverMarker != null;
    
    private UI.MarkerEdit _edit;
    public bool ignoreActivate;

    /// <summary>
    /// Screen-space gap between the pointer and the pin's screen point when the drag starts. Later
    /// pointer positions subtract it so the pin does not jump under the pointer.
    /// </summary>
    Vector2 _offset;
    /// <summary>
    /// Resting background colour, kept so Deactivate can tween back to it after Activate has
    /// tweened the background to white.
    /// </summary>
    Color _bgColor;

    /// <summary>
    /// Set only in Activate and cleared in Deactivate. OnDrag needs both this and IsLocked before
    /// it moves the pin.
    /// </summary>
    bool _canMove = false;

    private bool _isBolck = false;
    private API.SysalinPinType _pinType;


    public override void SetNewCoords(Vector2 coords)
    {
        // The base call updates Coords first, and the data then stores x as longitude and y as
        // latitude.
        base.SetNewCoords(coords);
        data.longitude = Coords.x;
        data.latitude = Coords.y;
    }
    
    public void SwitchLabel(bool enable)
    {
        if (label.gameObject.activeSelf != enable)
        {
            label.gameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// Checks run in priority order: the block style, then the transparent-background setting, then
    /// the creator. Each path that sets a colour also stores it in _bgColor. For example, with an
    /// unknown creator and bgTransparancy 0.8, the background is gray with alpha 0.8.
    /// </summary>
    public void UpdateBgOutline()
    {
        if (!bgImage)
        {
            return;
        }

        // Block pin has a fixed background.
        if (_isBolck)
        {
            bgImage.color = new Color(1f, 1f, 1f, 0.6f);
            bgImage.sprite = bgImageBlock;
            _bgColor = bgImage.color;
            return;
        }
        
        if (SettingsController.Instance.IsTransparentBg)
        {
            bgImage.color = Color.clear;
            _bgColor = bgImage.color;
            return;
        }

        if (data != null && string.IsNullOrWhiteSpace(data.createUserUuid) == false)
        {
            // If the marker was created by the current user, then we can hide the background transparently.
            if (data.createUserUuid == SysalinAPI.DefaultUser.uuid)
            {
                bgImage.color = Color.clear;
            }
            else
            {
                if (SysalinAPI.users.TryGetValue(data.createUserUuid, out var author))
                {
                    // In case: the author pin color is black, we cannot use black color for this.
                    var authorColor = author.pinColor == Color.black ? Color.gray : author.pinColor;
                   
                    // Apply transparency.
                    authorColor.a = bgTransparancy;
                    bgImage.color = authorColor;
                }
                else
                {
                    var backgroundColor = Color.gray;
                    backgroundColor.a = bgTransparancy;
                    bgImage.color = backgroundColor;
                }
            }
            
        }
        else
        {
            var backgroundColor = Color.gray;
            backgroundColor.a = bgTransparancy;
            bgImage.color = backgroundColor;
        }

        _bgColor = bgImage.color;
    }
    
    public override void SetData(SysalinMarker markerData)
    {
        base.SetData(markerData);

        // A pin counts as custom only when it has a pin type whose code is non-blank.
        bool customPin = data.pinType != null && string.IsNullOrWhiteSpace(data.pinType.code) == false;

        _pinType = data.pinType;

        // If the status is customized installed, then from the pin, find the disposition with the status2 code and use 
        // it's setting for the pin.
        if (customPin)
        {
            _isBolck = data.pinType.code.Equals("block", StringComparison.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(markerData.status2) == false)
            {
                // The sub-disposition replaces _pinType only when one is found, and data.pinType
                // keeps the original.
                var sub = data.pinType.GetSubDisposition(markerData.status2);
                if (sub != null)
                {
                    _pinType = sub; 
                }
            }
        }
        
        // For custom pins the label comes from _pinType, so a matched sub-disposition's label
        // wins.
        SetLabel(customPin ? _pinType.label : markerData.label);

        // This must run after _isBolck is set, because UpdateBgOutline reads that flag.
        UpdateBgOutline();

        // Sets not custom pin.
        if (customPin == false)
        {
            if (spriteIcon)
            {
                spriteIcon.color = Color.white;
                // Falls back to undIconBlock when there is no pin type or it has no image.
                spriteIcon.sprite = _pinType == null || _pinType.img == null ? undIconBlock : _pinType.img;
            }

            if (image)
            {
                image.sprite = bgImageBlock;
                if (_pinType != null)
                {
                    image.color = _pinType.color;
                }
            }

            return;
        }
        
        // Sets block pin.
        if (_isBolck)
        {
            if (spriteIcon)
            {
                spriteIcon.color = new Color(1f, 1f, 1f, 0.8f);
                spriteIcon.sprite = _pinType.img == null ? bgIconBlock : _pinType.img;
                spriteIcon.GetComponent<RectTransform>().sizeDelta = new Vector2(35, 35);
            }

            if (image)
            {
                image.sprite = bgImageBlock;
                image.color = _pinType.color;
            }
            
            return;
        }

        // Sets custom pin.
        if (spriteIcon)
        {
            // Unity's object-to-bool conversion treats a missing sprite as false.
            if (_pinType.img)
            {
                spriteIcon.color = Color.white;
                spriteIcon.sprite = _pinType.img;
            }
            else
            {
                // If no icon was found in the pin settings, hide the icon in the UI.
                // It could be that the user has changed the entire pin and, if the icon did not exist, 
                // the original PNG icon could also remain.
                spriteIcon.color = Color.clear;
            }
        }

        if (image)
        {
            image.color = _pinType.color;
        }
    }

    public override void UpdatePinSize(float multiplier)
    {
        // Reduce size of block pin when zoom in.
        if (_isBolck)
        {
            // Example: 1.0 becomes 0.9, and 0.15 is clamped to 0.1.
            multiplier = Mathf.Max(0.1f, multiplier - 0.1f);
        }
        
        base.UpdatePinSize(multiplier);
        // The label is scaled by the reciprocal of the multiplier after any reduction. For
        // example, a multiplier of 2 gives a label scale of 0.5.
        label.transform.localScale = Vector3.one * (1f / multiplier);
    }

    public override void Activate()
    {
        if (ignoreActivate)
        {
            return;
        }

        base.Activate();

        if (bgImage)
        {
            bgImage.DOColor(Color.white, .3f);
        }

        _canMove = true;
    }

    public override void Deactivate()
    {
        base.Deactivate();

        // This is cleared before the ignoreActivate check, so even ignored markers stop accepting
        // moves.
        _canMove = false;

        if (ignoreActivate)
        {
            return;
        }

        if (transform && SettingsController.Instance)
        {
            base.Deactivate();
        }

        if (bgImage)
        {
            bgImage.DOColor(_bgColor, .3f);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        PointerOverMarker = this;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        PointerOverMarker = null;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (ignoreActivate)
        {
            return;
        }

        // IsLocked is set by BeginDrag. The pin scales back to BaseScale and then deactivates. It
        // is moved to the release point before UpdateMarkerCoords commits the coordinates.
        if (IsLocked)
        {
            transform.DOComplete();
            transform.DOScale(BaseScale, .3f).OnComplete(Deactivate);

            MarkerSpawner.Instance.MoveMarker(this, eventData.position - _offset);
            MarkerSpawner.Instance.UpdateMarkerCoords(this);
        }

        if (SettingsController.Instance.DropPinOnTap)
        {
            PointerOverMarker = null;
        }
    }

    public void BeginDrag()
    {
        if (ignoreActivate)
        {
            return;
        }

        // DOComplete finishes any running tween first, so the 1.2x scale-up starts from a settled
        // state.
        transform.DOComplete();
        transform.DOScale(BaseScale * 1.2f, .3f).OnComplete(ActivateDrag);
        _offset = Input.mousePosition - Camera.main.WorldToScreenPoint(rectTransform.position);
        IsLocked = true;
    }

    private void ActivateDrag()
    {
        // Cancels when no marker is pressed, the map is being dragged, or more than one finger is
        // down. It then unlocks the pin and gives dragging back to the map.
        if (!IsPointerOverMarker || Sysalin.Maps.MapGesturesController.Instance.IsDragged || Input.touchCount > 1)
        {
            Deactivate();
            IsLocked = false;
            Sysalin.Maps.MapGesturesController.Instance.CanDragMap = true;
            return;
        }

        Activate();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (ignoreActivate)
        {
            return;
        }

        if (!IsLocked)
        {
            return;
        }

        if (!_canMove)
        {
            return;
        }

        // Uses the pointer position minus the stored offset, keeping the grab point fixed relative
        // to the pin.
        MarkerSpawner.Instance.MoveMarker(this, eventData.position - _offset);
    }

    public void SetLabel(string newLabel)
    {
        label.text = newLabel;
    }
}
}
