/*
 * A ScriptableObject asset, created from the Sysalin/JobStateUIData menu entry, holds an editable
 * array pairing each JobCardState with a Color; the array starts empty.
 */
using System;
using UnityEngine;

namespace Sysalin.JobBoard
{
    [CreateAssetMenu(fileName = "JobStateUIData", menuName = "Sysalin/JobStateUIData")]
    public class JobStateObject : ScriptableObject
    {
        [Serializable]
        public struct JobStateUIData
        {
            public JobCardState state;
            public Color color;
        }

        public JobStateUIData[] ArrayOfJobStateData = new JobStateUIData[]{};

        public void GetColor(JobCardState state)
        {
            
        }
    }
}
