/*
 * Spins the object about its Z axis by speed degrees per second; a positive speed turns it
 * clockwise.
 */
using DG.Tweening;
using UnityEngine;

namespace UI.Effects
{
    public class UIRotator : MonoBehaviour
    {
        [SerializeField] [Range(-360, 360)] 
        private float speed = 10;
        
        void Update()
        {
            transform.Rotate(0, 0, -Time.deltaTime * speed);
        }
    }
}
