/*
 * A Burst-compiled parallel transform job that sets each transform's local position from positions
 * at the same index.
 */
using Unity.Burst;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Jobs;

[BurstCompile]
public struct UpdateObjectPosJob : IJobParallelForTransform
{
    [ReadOnly] public NativeArray<Vector3> positions;

    public void Execute(int index, TransformAccess transform)
    {
        transform.localPosition = positions[index];
    }
}
