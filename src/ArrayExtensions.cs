using System.Linq;
using System;

public static class ArrayExtensions {
    /// <summary>
    /// Provides a random element of an array.
    /// </summary>
    /// <typeparam name="T">The generic type.</typeparam>
    /// <param name="source">The array to get an element from.</param>
    /// <returns>A random element.</returns>
    public static T randomElement<T>(T[] source) {
        // A new Random per call is seeded from the clock, so calls close in time can return the
        // same element.
        System.Random rnd = new System.Random();
        return source[rnd.Next(0, source.Length)];
    }

    /// <summary>
    /// Provides a shuffled version of an array.
    /// </summary>
    /// <typeparam name="T">The generic type.</typeparam>
    /// <param name="source">The array to shuffle.</param>
    /// <returns>A shuffle array.</returns>
    public static T[] shuffleArray<T>(this T[] source) {
        // Sorting by a random key gives a new shuffled array and leaves the source unchanged.
        System.Random rnd = new System.Random();
        return source.OrderBy(n => rnd.Next()).ToArray();
    }
}
