/*
 * Clone maps each item through ICloneable.Clone lazily, so every enumeration clones again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public static class Extensions {
	
	public static IEnumerable<T> Clone<T>(this IEnumerable<T> collection) where T : System.ICloneable {
		return collection.Select(item => (T) item.Clone());
	}
}
