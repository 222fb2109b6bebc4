/*
 * Burst-compiled parallel transform job that moves each transform to the position at the same
 * index in NewPositions.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Jobs;

[BurstCompile]
public struct UpdateOwnerTransformJob : IJobParallelForTransform
{
    [ReadOnly] public NativeArray<Vector3> NewPositions;

    public void Execute(int index, TransformAccess transform)
    {
        transform.position = NewPositions[index];
    }
}
