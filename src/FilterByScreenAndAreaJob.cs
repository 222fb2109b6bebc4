/*
 * Burst-compiled parallel job that flags an owner position as visible when it lies inside the
 * ScreenBounds polygon and, if HasAreaFilter is set, also inside the AreaPoints polygon.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Utils;

[BurstCompile]
public struct FilterByScreenAndAreaJob : IJobParallelFor
{
    [ReadOnly] public bool HasAreaFilter;
    [ReadOnly] public NativeArray<float2> OwnerPositions;
    [ReadOnly] public NativeArray<float2> AreaPoints;
    [ReadOnly] public NativeArray<float2> ScreenBounds;
    [WriteOnly] public NativeArray<bool> VisibilityResults;

    public void Execute(int index)
    {
        if (!JobsHelper.IsPointInside(ScreenBounds, OwnerPositions[index])) return;
        if (HasAreaFilter && !JobsHelper.IsPointInside(AreaPoints, OwnerPositions[index])) return;
        // Only true is ever written, so a rejected index keeps its prior value and
        // VisibilityResults must start all false.
        VisibilityResults[index] = true;
    }
}
