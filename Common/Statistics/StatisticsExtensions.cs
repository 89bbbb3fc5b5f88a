/*
 * Holds numeric helpers over sequences. LargestTriangleThreeBuckets reduces an ordered list of (x,
 * y) points to a set number of points while keeping the shape of the curve. It first copies the
 * input into a list, then keeps the first point, picks one point per bucket, and keeps the last
 * point. StdDev gives the spread of a sequence of doubles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Statistics
{
  /// <summary>
  /// Provides extension methods on IEnumerable.
  /// </summary>
  public static class StatisticsExtensions
  {
    /// <summary>
    /// This is an attempt to implement the flot-downsample algorithm
    /// that works on a generic IEnumerable&lt;Tuple&lt;double, double>>
    /// It should produce similar results to the javascript implementation.
    /// </summary>      
    public static IEnumerable<Tuple<Double, Double>> LargestTriangleThreeBuckets( this IEnumerable<Tuple<Double, Double>> d, Int32 threshold )
    {
      // The list is materialised once because the algorithm reads points by index many times.
      var data = d.ToList();

      var dataLength = data.Count;

      // A threshold of zero, or one no smaller than the point count, returns every point
      // unchanged.
      if ( threshold >= dataLength || threshold == 0 )
        return data; // Nothing to do


      // The buckets are the points strictly between the first and last points. For 10 points and a
      // threshold of 5, every = 8 / 3 ≈ 2.667, giving buckets 1–2, 3–5 and 6–8. Each step then
      // compares against the average of the next bucket: points 3–5, then 6–8, then only point 9,
      // because the end index is clamped to 10.
      var sampled = new List<Tuple<Double, Double>>( threshold );

      // Bucket size. Leave room for start and end data points
      double every = ( dataLength - 2 ) / ( (double) threshold - 2 );
      int nextIndex = 0;
      Tuple<double, double> maxAreaPoint = new Tuple<double, double>( 0, 0 );
      int maxAreaIndex = 0;

      #region Always add the first point
      sampled.Add( data[nextIndex] );
      #endregion

      // A threshold of 2 runs this loop zero times, so only the first and last points are
      // returned.
      for ( int i = 0; i < threshold - 2; i++ )
      {
        double avgX = 0;
        double avgY = 0;
        int avgRangeStart = (int) ( Math.Floor( ( i + 1 ) * every ) + 1 );
        int avgRangeEnd = (int) ( Math.Floor( ( i + 2 ) * every ) + 1 );
        avgRangeEnd = avgRangeEnd < dataLength ? avgRangeEnd : dataLength;

        int avgRangeLength = avgRangeEnd - avgRangeStart;

        #region Calculate point average for next bucket (containing c)
        for ( ; avgRangeStart < avgRangeEnd; avgRangeStart++ )
        {
          avgX += data[avgRangeStart].Item1;
          avgY += data[avgRangeStart].Item2;
        }
        avgX /= avgRangeLength;
        avgY /= avgRangeLength;
        #endregion Calculate point average for next bucket (containing c)

        #region Get the range for this bucket
        int rangeOffs = (int) ( Math.Floor( ( i + 0 ) * every ) + 1 );
        int rangeTo = (int) ( Math.Floor( ( i + 1 ) * every ) + 1 );
        #endregion

        // Point a
        double pointAx = data[nextIndex].Item1; 
        double pointAy = data[nextIndex].Item2;
        // Starting at -1 means a bucket whose areas are all zero still picks its first point.
        double maxArea = -1;

        #region Find point to add
        // The area is half the absolute cross product of the triangle made by the last chosen
        // point a, candidate b and the next bucket's average c. The candidate with the largest
        // area wins, and the first one wins a tie because the test is strictly greater than.
        for ( ; rangeOffs < rangeTo; rangeOffs++ )
        {
          // Calculate triangle area over three buckets
          var area = Math.Abs( ( pointAx - avgX ) * ( data[rangeOffs].Item2 - pointAy ) - ( pointAx - data[rangeOffs].Item1 ) * ( avgY - pointAy ) ) * 0.5D;
          if ( area > maxArea )
          {
            maxArea = area;
            maxAreaPoint = data[rangeOffs];
            maxAreaIndex = rangeOffs; // Next a is this b
          }
        }
        #endregion

        sampled.Add( maxAreaPoint ); // Pick this point from the bucket
        // The winner becomes point a for the next bucket, so each choice depends on the one before
        // it.
        nextIndex = maxAreaIndex; // This is the 'a' that is added in the next iteration
      }

      // Always add last
      sampled.Add( data[dataLength - 1] );

      return sampled;
    }


    /// <summary>
    /// Calculate the Standard Deviation of a collection of doubles
    /// </summary>
    /// <param name="values">Enumerable of double</param>
    /// <returns>Standard Deviation of values</returns>
    public static double StdDev( this IEnumerable<double> values )
    {
      // The sequence is enumerated up to three times: once for Count, once for Average and once
      // for Sum.
      double stdDeviation = 0;
      int count = values.Count();

      // Zero or one value returns 0.
      if ( count > 1 )
      {
        //Compute avg
        double avg = values.Average();

        //Perform the Sum of (value-avg)² and Avg
        double sum = values.Sum( d => ( d - avg ) * ( d - avg ) );

        //Put it all together
        stdDeviation = Math.Sqrt( sum / count );
      }

      return stdDeviation;
    }
  }
}
