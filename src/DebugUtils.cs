/*
 * Assert throws a plain Exception on false; its calls are compiled away unless DEBUG is defined.
 */
using System;
using UnityEngine;
using System.Diagnostics;

public class DebugUtils {
	[Conditional("DEBUG")]
	public static void Assert(bool condition) {
		if (!condition)
		{
			throw new Exception();
		}
	}
}
