/*
 * Holds a job's id, booking reference and pack date together.
 */
using System;

namespace Mobile.ViewModels
{
  internal class JobReference
  {
    public string Id { get; set; }

    public string BookingRef { get; set; }

    public DateTime PackDate { get; set; }
  }
}
