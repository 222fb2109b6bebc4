using ListScreen;
using Scheduler;
using UI;
using UnityEngine;

namespace Sysalin
{
    /// <summary>
    /// MapScene hub: list rows, menus and widgets reach the shared screens through it. The
    /// references are set in the scene; Instance is the last one that ran Awake.
    /// </summary>
    public class AppManager : MonoBehaviour
    {
        public static AppManager Instance;

        public WebViewController WebViewController;
        public MainScheduler MainScheduler;
        public TasksDetailVC TasksDetailVC;
        public ActionScreenLoader ActionScreenLoader;
        public EmployeePreviewCardController EmployeePreviewCardController;
        public TaskListVC TaskListVC;

        private void Awake()
        {
            Instance = this;
        }
    }
}
