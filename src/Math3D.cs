/*
 * Computes the launch velocity that carries a body from start to target in exactly the given time
 * under Unity's gravity.
 */
using UnityEngine;

public static class Math3D {

    public static Vector3 trajectoryVelocity(Vector3 start, Vector3 target, float time) {
        var toTarget = target - start;
        var toTargetXZ = new Vector3(toTarget.x, 0f, toTarget.z);
        var y = toTarget.y;
        var xz = toTargetXZ.magnitude;

        var t = time;
        // Solves y = v*t - g*t²/2 for v; e.g. y=0, t=2, g=9.81 gives 0/2 + 0.5*9.81*2 = 9.81.
        var v0y = y / t + 0.5f * Physics.gravity.magnitude * t;
        var v0xz = xz / t;

        var result = toTargetXZ.normalized;
        result *= v0xz;
        result.y = v0y;

        return result;
    }
}
