/*
 * Wraps a job step with an optional geofence and tests whether a position falls inside it; the
 * fence is parsed from the step's text coordinates and radius when the step exposes them.
 */
using Contracts.Enumerations;
using Contracts.Interfaces;
using Shiny.Locations;
using System;
using System.Globalization;

namespace Mobile.Handlers.Assistant
{
    public class AssistantJobStep
    {
        public IJobStepDetail JobStep { get; set; }
        public Position Location { get; set; }
        public double? RadiusKMS { get; set; }
        public bool HasGeofence => Location != null;
        public bool IsInsideGeofence(Position position)
        {
            if (Location == null)
                return false;

            var distance = position.GetDistanceTo(Location);
            // Without a configured radius the fence is 1 km, and a position exactly on the edge
            // counts as inside.
            var radiusKms = RadiusKMS ?? 1;

            return distance.TotalKilometers <= radiusKms;
        }

        public static AssistantJobStep FromJobStep(IJobStepDetail jobstep)
        {
            if (jobstep == null)
                return null;

            var location = new AssistantJobStep
            {
                JobStep = jobstep

            };

            if (jobstep is IJobStepDetailHasGpsCoordinates gps)
            {
                if (!string.IsNullOrEmpty(gps.GpsCoordinates))
                {
                    var split = gps.GpsCoordinates.Split(',');

                    if (split.Length == 2 && !string.IsNullOrWhiteSpace(split[0]) && !string.IsNullOrWhiteSpace(split[1]))
                        location.Location = new Position(Convert.ToDouble(split[0],CultureInfo.InvariantCulture), Convert.ToDouble(split[1], CultureInfo.InvariantCulture));
                }
                if (!string.IsNullOrEmpty(gps.GpsRadius))
                {
                    location.RadiusKMS = Convert.ToDouble(gps.GpsRadius, CultureInfo.InvariantCulture);
                }
            }

            return location;
        }
    }
}
