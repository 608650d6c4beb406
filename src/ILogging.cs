/*
 * Declares the game's logging contract: plain events, events with named values, and view visits.
 */
using System.Collections.Generic;

/// <summary>
/// Basic Logging interface for use in the game.
/// </summary>
public interface ILogging
{
    void Log(string message);

    void Log(string message, IDictionary<string, object> content);

    void LogView(string viewName);
}
