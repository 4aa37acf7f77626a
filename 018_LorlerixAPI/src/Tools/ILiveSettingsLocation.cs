/*
 * Exposes a single read-only path string for live settings.
 */
using System;

namespace Lorlerix.API.Tools
{
    public interface ILiveSettingsLocation
    {
        String LiveSettingsPath { get; }
    }
}
