/*
 * Pairs a label, defaulting to "Action", with an optional int-taking handler.
 */
using System;

namespace Fast.Model;

public sealed record ActionCell(string Label = "Action", Action<int>? Handler = null);
