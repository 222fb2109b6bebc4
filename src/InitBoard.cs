/*
 * Offers a choice between two boards set in the Inspector. Each button hides this selector, shows
 * the board canvas and the board object, and then starts the board's routing with that button's
 * board string, so the board is already active when StartRouting is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class InitBoard : MonoBehaviour
{
    [SerializeField] private string board1;
    [SerializeField] private string board2;

    [SerializeField] private Button board1Button;
    [SerializeField] private Button board2Button;

    [SerializeField] private Transform boardCanvas;

    [SerializeField] private Sysalin.JobBoard.JobsKanbanBoard jobsKanbanBoard;

    private void Start()
    {
        board1Button.onClick.AddListener(() =>
        {
            this.gameObject.SetActive(false);
            boardCanvas.gameObject.SetActive(true);
            jobsKanbanBoard.gameObject.SetActive(true);
            jobsKanbanBoard.StartRouting(board1);
        });
        
        board2Button.onClick.AddListener(() =>
        {
            this.gameObject.SetActive(false);
            boardCanvas.gameObject.SetActive(true);
            jobsKanbanBoard.gameObject.SetActive(true);
            jobsKanbanBoard.StartRouting(board2);
        });
    }
}
