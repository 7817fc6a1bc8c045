using System.Linq;
using System;

public static class ArrayExtensions {
    // One generator for all calls, so calls close in time still draw different numbers.
    static readonly System.Random rnd = new System.Random();

    /// <summary>
    /// Provides a random element of an array.
    /// </summary>
    /// <typeparam name="T">The generic type.</typeparam>
    /// <param name="source">The array to get an element from.</param>
    /// <returns>A random element.</returns>
    public static T randomElement<T>(T[] source) {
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
        return source.OrderBy(n => rnd.Next()).ToArray();
    }
}
