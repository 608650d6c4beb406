/*
 * Logger that discards every message and view while still meeting ILogging.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DummyLogging : ILogging {

	public void Log (string message) { }
	public void Log (string message, IDictionary<string,object> content) { }
	public void LogView (string viewName) { }
}
