/*
 * Serializable x, y, z holder that converts from Vector3 through a constructor or an explicit
 * cast, and back through UnityVector3.
 */
using UnityEngine;

[System.Serializable]
public class SerializableVector3
{
    public float x;
    public float y;
    public float z;
    
    public SerializableVector3()
    {
        x = 0;
        y = 0;
        z = 0;
    }

    public SerializableVector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public SerializableVector3(Vector3 vector)
    {
        this.x = vector.x;
        this.y = vector.y;
        this.z = vector.z;
    }

    /// <summary>
    /// Explicit, so converting a Vector3 needs a cast, and each conversion allocates a new object.
    /// </summary>
    public static explicit operator SerializableVector3(Vector3 original)
    {
        return new SerializableVector3(original);
    }

    public Vector3 UnityVector3 {
        get
        {
            return new Vector3(x, y, z);
        }
    }
    
    /// <summary>
    /// Zero and One return a new instance on every access, so changing one result cannot affect
    /// later ones.
    /// </summary>
    public static SerializableVector3 Zero
    {
        get
        {
            return new SerializableVector3();
        }
    }

    public static SerializableVector3 One 
    {
        get
        {
            return new SerializableVector3(1,1,1);
        }
    }

    public static SerializableVector3 operator+(SerializableVector3 a, SerializableVector3 b)
    {
        return new SerializableVector3(a.x+b.x,a.y+b.y,a.z+b.z);
    }

    public static SerializableVector3 operator-(SerializableVector3 a,SerializableVector3 b)
    {
        return new SerializableVector3(a.x-b.x,a.y-b.y,a.z-b.z);
    }

    /// <summary>
    /// Component-wise, not dot or cross: (1, 2, 3) * (2, 2, 2) is (2, 4, 6). Division follows float
    /// rules, so a zero component gives infinity or NaN.
    /// </summary>
    public static SerializableVector3 operator*(SerializableVector3 a,SerializableVector3 b)
    {
        return new SerializableVector3(a.x*b.x,a.y*b.y,a.z*b.z);
    }
    
    public static SerializableVector3 operator/(SerializableVector3 a,SerializableVector3 b)
    {
        return new SerializableVector3(a.x/b.x,a.y/b.y,a.z/b.z);
    }
}
