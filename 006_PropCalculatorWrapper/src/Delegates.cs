/*
 * Declares two unsafe callback types that receive a raw pointer to doubles.
 */
using System;

namespace BelneLia.TorroRex.PropCalculatorWrapper {
	/// <summary>
	/// The pointer carries no length, so both sides must agree on the count.
	/// </summary>
	public unsafe delegate void NewIndepVars(Double* vals);
	public unsafe delegate void ObjectiveFunction(Double* vals);
}
