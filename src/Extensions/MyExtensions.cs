/*
 * Shuffles a list in place by the Fisher–Yates method, using Unity's random generator.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Extensions {
	public static class MyExtensions {
		public static void Shuffle<T>(this List<T> list) {
			int n = list.Count;
			while (n > 1) {
				n--;
				// The integer Range excludes its maximum, so k runs 0..n.
				int k = UnityEngine.Random.Range(0, n + 1);
				T value = list[k];
				list[k] = list[n];
				list[n] = value;
			}
		}
	}
}
