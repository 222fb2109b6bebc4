/*
 * Holds the references a slide prefab exposes: its image loader and its preview and delete
 * buttons.
 */
using Leaderboard;
using UnityEngine;
using UnityEngine.UI;

public class Slides : MonoBehaviour
{
    public ImageLoader imageLoader;
    public Button previewButton;
    public Button deleteButton;
}
