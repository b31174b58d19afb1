/*
 * Finds grid routes between two points with an A* search over directed, weighted edges between
 * grid cells, and yields up to k alternative routes. Callers add edges through AddGridElement,
 * which packs each (x, y) pair into one uint id and records both directions for two-way edges.
 * GetKShortestPath moves both ends to a nearby cell that has outgoing edges and runs the search.
 * After each route it multiplies the costs of that route's edges in a per-call table, so later
 * searches see different costs. Subclasses decide where edges are kept; the disc-backed one
 * batches them in memory and writes them to a project database table, reading them back by source
 * id during the search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Sylarel.Data;
using Sylarel.Data.Filtering;
using NetworkDataStructure;
using BelraVel.Util;
using System.Data;

namespace BelraVel.Analysis
{
  class AnalyzerFactory {
    /// <summary>
    /// Compared against the expected segment count, not a byte size: above 512 * 1024 * 1024
    /// segments the disc-backed analyzer is chosen.
    /// </summary>
    const int InMemoryLimit = 512 * 1024 * 1024;

    internal static IAnalyzer GetAnalyzer(int expectedSegmentCount) {
      if (expectedSegmentCount > InMemoryLimit)
        return new DiscUsingAnalyzer();

      return new InMemoryAnalyzer(expectedSegmentCount);
    }
  }

  #region DiscUsingAnalyzer
  /// <summary>
  /// Keeps edges in a database table at the project database path. It buffers up to bufferLimit
  /// records in memory and writes them in one table update whenever the buffer is full or
  /// DoneAdding is called.
  /// </summary>
  public class DiscUsingAnalyzer : AnalyzerBase {
    PermanencyProvider provider;
    const int bufferLimit = 512 * 1024;

    /// <summary>
    /// Fixed array of bufferLimit records; bufferedCount is how many of its front entries are still
    /// waiting to be written.
    /// </summary>
    CostRecord[] buffer;
    int bufferedCount;
    /// <summary>
    /// False until the first flush completes, so GetWritableTable receives true only on the first
    /// flush.
    /// </summary>
    bool addedBefore;

    /// <summary>
    /// Counts every record handed to AddItem, including both directions of a two-way element,
    /// whether it has been written yet or not.
    /// </summary>
    uint elementCount;
    public override uint ElementCount {
      get { return elementCount; }
    }

    public DiscUsingAnalyzer() {
      this.buffer = new CostRecord[DiscUsingAnalyzer.bufferLimit];
      this.bufferedCount = 0;
      this.elementCount = 0;
      string projectDbFilePath = CorridorUtil.Instance.GetProjectDbFilePath();
      this.provider =
          new PermanencyProvider(projectDbFilePath);
    }

    protected override void AddItem(CostRecord item) {
      elementCount++;

      // A full buffer is flushed first, which resets bufferedCount to 0, so the new item then
      // lands at index 0 of the emptied buffer.
      if (bufferedCount < bufferLimit) {
        buffer[bufferedCount++] = item;
      } else {
        AddBufferedElements();
        buffer[bufferedCount++] = item;
      }
    }

    /// <summary>
    /// Writes whatever is left in the buffer; records added since the last flush are not in the
    /// table, and so not seen by searches, until this runs.
    /// </summary>
    public override void DoneAdding() {
      this.AddBufferedElements();
    }

    private void AddBufferedElements() {
      // All buffered rows go in through one table and one Update call; if opening the table or
      // Update throws, addedBefore and bufferedCount are left as they were.
      using (ISylarelTable table = this.provider.GetWritableTable(addedBefore == false)) {
        for (int i = 0; i < bufferedCount; i++) {
          ISylarelRow row = table.NewRow();
          table.Rows.Add((DataRow)row);
          row["SourceId"] = buffer[i].Src;
          row["DestinationId"] = buffer[i].Dst;
          row["Cost"] = buffer[i].Cost;
        }
        table.Update();
      }
      this.addedBefore = true;
      this.bufferedCount = 0;
    }

    /// <summary>
    /// Lazy: the table is opened on the first MoveNext and disposed when enumeration ends or the
    /// enumerator is disposed, so a caller that stops after the first record, as
    /// GetClosestGridPoint does, still releases it. A null table yields nothing.
    /// </summary>
    protected override IEnumerable<CostRecord> GetRecordsWithSrcId(uint srcId) {
      using (ISylarelTable table = this.provider.GetReadableTable()) {
        if (table == null) {
          yield break;
        }
        table.Criteria.AddBinaryOperator("SourceId", OgcBinaryOperatorType.EQ, srcId);
        table.FetchRows();
        while (table.Read()) {
          CostRecord result;
          result.Src = srcId;
          result.Dst = Convert.ToUInt32(table.Current["DestinationId"]);
          result.Cost = Convert.ToSingle(table.Current["Cost"]);
          yield return result;
        }
        table.Criteria.Operands.Clear();
      }
    }

    /// <summary>
    /// Looks up the stored cost of one directed edge by filtering on both ids; throws when the
    /// table can't be opened or no row matches. UpdatePreferentials calls it when an edge gets its
    /// first adjusted cost.
    /// </summary>
    protected override double GetCost(uint srcId, uint dstId) {
      using (ISylarelTable table = this.provider.GetReadableTable()) {
        if (table == null) {
          throw new Exception(MultiLang.ml.ml_string(24, "Tabloya erişilemiyor"));
        }
        table.Criteria.AddBinaryOperator("SourceId", OgcBinaryOperatorType.EQ, srcId);
        table.Criteria.AddBinaryOperator("DestinationId", OgcBinaryOperatorType.EQ, dstId);
        table.FetchRows();
        if (table.Read()) {
          return (double)table.Current["Cost"];
        } else {
          throw new Exception(MultiLang.ml.ml_string(25, "Boyle bir kayıt yok: src : ") + srcId + " dsc : " + dstId);
        }
      }
    }

    /// <summary>
    /// Disposes the provider once; later calls do nothing because the field is nulled.
    /// </summary>
    public override void Dispose() {
      if (provider != null) {
        this.provider.Dispose();
        provider = null;
      }
    }
  }
  #endregion
  #region AnalyzerBase

  /// <summary>
  /// Holds the grid id scheme, the bounding box of added points and the route search; subclasses
  /// supply only storage through AddItem, DoneAdding, GetRecordsWithSrcId and GetCost.
  /// </summary>
  public abstract class AnalyzerBase : IAnalyzer, IDisposable {
    /// <summary>
    /// Ids pack a cell as x * 17000 + y, so GetPoint recovers x and y only while y is below 17000.
    /// Example: (3, 5) gives 51005, and 51005 / 17000 = 3, 51005 % 17000 = 5.
    /// </summary>
    const uint coefficient = 17000;
    /// <summary>
    /// Bounding box of the endpoints added so far, widened in AddGridElement; GetClosestGridPoint
    /// gives up on points outside it.
    /// </summary>
    protected uint minX, maxX, minY, maxY;

    public abstract uint ElementCount { get; }

    protected abstract void AddItem(CostRecord item);

    public abstract void DoneAdding();

    public abstract void Dispose();

    protected static uint GetId(uint x, uint y) {
        return (x * coefficient + y);
    }

    protected static Point2d GetPoint(uint id) {
      Point2d result;
      result.X = id / coefficient;
      result.Y = id % coefficient;
      return result;
    }

    protected abstract IEnumerable<CostRecord> GetRecordsWithSrcId(uint srcId);

    protected abstract double GetCost(uint srcId, uint dstId);

    /// <summary>
    /// Adds a grid element to the network.
    /// </summary>
    /// <param name="startX">x value of the start point of the element to be added</param>
    /// <param name="startY">y value of the start point of the element to be added</param>
    /// <param name="endX">x value of the end point of the element to be added</param>
    /// <param name="endY">y value of the end point of the element to be added</param>
    /// <param name="cost">cost of the element to be added</param>
    /// <param name="oneWay">true if the path is one way, false if two way</param>
    public void AddGridElement(uint startX, uint startY, uint endX, uint endY, float cost, bool oneWay) {
      CostRecord item;
      item.Src = AnalyzerBase.GetId(startX, startY);
      item.Dst = AnalyzerBase.GetId(endX, endY);
      item.Cost = cost;
      AddItem(item);

      // A two-way element becomes two directed records with the same cost, so ElementCount grows
      // by two.
      if (oneWay == false) {
        CostRecord reverseItem;
        reverseItem.Src = item.Dst;
        reverseItem.Dst = item.Src;
        reverseItem.Cost = cost;
        AddItem(reverseItem);
      }

      if (startX < minX) minX = startX;
      if (startX > maxX) maxX = startX;
      if (startY < minY) minY = startY;
      if (startY > maxY) maxY = startY;
      if (endX < minX) minX = endX;
      if (endX > maxX) maxX = endX;
      if (endY < minY) minY = endY;
      if (endY > maxY) maxY = endY;
    }


    /// <summary>
    /// Calculates the best path from given start point to given end point.
    /// </summary>
    /// <param name="startX">x value of the start point</param>
    /// <param name="startY">y value of the start point</param>
    /// <param name="endX">x value of the end point</param>
    /// <param name="endY">y value of the end point</param>
    public IEnumerable GetKShortestPath(uint startX, uint startY, uint endX, uint endY, int k, double advancementRatio) {
      // Maps source id to destination id to an adjusted cost. It starts empty on each call and
      // lives only for this enumeration, so adjustments don't carry over between calls.
      Dictionary<uint, Dictionary<uint, double>> preferentialPathCosts = new Dictionary<uint, Dictionary<uint, double>>();
      uint startId = GetId(startX, startY);
      uint endId = GetId(endX, endY);
      // Both ends are moved to a nearby cell that has outgoing records, searching at most 8 steps
      // away; when none is found the id becomes UInt32.MaxValue.
      startId = GetClosestGridPoint(startId, Way.None, 0, 8);
      endId = GetClosestGridPoint(endId, Way.None, 0, 8);
      // One list is reused: each search clears and refills it, so a caller that keeps a yielded
      // path must copy it before asking for the next one.
      IList<Point> result = new List<Point>();
      // Stops after k paths or as soon as a search finds none. Each path's edges are rescaled
      // after it is yielded, so the next search runs on the new costs.
      while (k-- > 0 && ExecuteAlgorithm(startId, endId, result, preferentialPathCosts)) {
        yield return result;
        UpdatePreferentials(result, preferentialPathCosts, advancementRatio);
      }
    }

    /// <summary>
    /// A* search from srcId to dstId. g is the sum of edge costs, using the adjusted cost from
    /// preferentials where one exists, and h is the straight-line grid distance to dstId. Returns
    /// false when the open set empties without reaching dstId, leaving resultToPopulate empty.
    /// </summary>
    private bool ExecuteAlgorithm(uint srcId, uint dstId, IList<Point> resultToPopulate, Dictionary<uint, Dictionary<uint, double>> preferentials) {
      INode current = null;
      // The start node has parent uint.MaxValue and g 0; its h value doesn't matter because it is
      // the only node in the open set.
      INode child = new Node(uint.MaxValue, srcId, 0, double.MaxValue);
      OpenSet openSet = new OpenSet();
      IClosedSet closedSet = new CorridorClosedSet();
      openSet.Add(child);
      bool found = false;
      resultToPopulate.Clear();
      while (!openSet.IsEmpty()) {
        current = openSet.Remove();
        // The goal is tested when a node is taken out, not when it is added, and the goal node is
        // never put in the closed set; PopulateResult starts from it directly.
        if (current.UniqueId == dstId) {
          found = true;
          break;
        }
        foreach (CostRecord item in GetRecordsWithSrcId(current.UniqueId)) {
          double preferentialCost;
          if (preferentials.ContainsKey(item.Src) && preferentials[item.Src].ContainsKey(item.Dst)) {
            preferentialCost = preferentials[item.Src][item.Dst];
          } else {
            preferentialCost = item.Cost;
          }
          double newGValue = current.GValue + preferentialCost;
          // When PeekAndChange returns true or the neighbour is already closed, no new node is
          // made; otherwise a node is created with this edge's source as its parent.
          if (openSet.PeekAndChange(item.Dst, newGValue, item.Src) || closedSet.Contains(item.Dst)) {
            continue;
          }
          double hValue = Math.Sqrt(IdDistanceSquared(item.Dst, dstId));
          child = new Node(item.Src, item.Dst, newGValue, hValue);
          openSet.Add(child);
        }
        // Expanded nodes go into the closed set so PopulateResult can later find them by id
        // through ParentId.
        closedSet.Add(current);
      }
      if (found) {
        PopulateResult(current, resultToPopulate, srcId, closedSet);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Converts to double before subtracting: uint subtraction would wrap, so 3 - 5 would give
    /// 4294967294 instead of -2.
    /// </summary>
    private static double IdDistanceSquared(uint id1, uint id2) {
      Point2d point1 = GetPoint(id1);
      Point2d point2 = GetPoint(id2);
      double dx = (double)point1.X - (double)point2.X;
      double dy = (double)point1.Y - (double)point2.Y;
      return dx * dx + dy * dy;
    }

    /// <summary>
    /// Multiplies by ratio the cost of each edge between consecutive path points. An edge met for
    /// the first time starts from its stored cost from GetCost; one already adjusted is multiplied
    /// again, so the factor compounds. Example: stored cost 2 and ratio 1.5 give 3 after the first
    /// path and 4.5 if a later path uses that edge too.
    /// </summary>
    private void UpdatePreferentials(IList<Point> result, Dictionary<uint, Dictionary<uint, double>> preferentialPathCosts, double ratio) {
      // result does not hold the start point, so the edge leaving the start keeps its cost. An
      // empty path, where start and end are one node, has no edge to make dearer.
      if (result.Count == 0) {
        return;
      }
      uint currentId = GetId((uint)result[0].X, (uint)result[0].Y);
      for (int i = 1; i < result.Count; i++) {
        uint nextId = GetId((uint)result[i].X, (uint)result[i].Y);
        Dictionary<uint, double> nextPaths;
        double newCost;
        if (preferentialPathCosts.ContainsKey(currentId)) {
          nextPaths = preferentialPathCosts[currentId];
          if (nextPaths.ContainsKey(nextId)) {
            newCost = nextPaths[nextId] * ratio;
            nextPaths[nextId] = newCost;
          } else {
            newCost = GetCost(currentId, nextId) * ratio;
            nextPaths.Add(nextId, newCost);
          }
        } else {
          nextPaths = new Dictionary<uint, double>();
          newCost = GetCost(currentId, nextId) * ratio;
          nextPaths.Add(nextId, newCost);
          preferentialPathCosts.Add(currentId, nextPaths);
        }
        currentId = nextId;
      }
    }

    /// <summary>
    /// Walks parent links back from the goal through the closed set and inserts each point at the
    /// front, so the list runs from start to end. The start itself is left out, and when the goal
    /// is the start the list stays empty.
    /// </summary>
    private void PopulateResult(INode currentNode, IList<Point> resultToPopulate, uint srcId, IClosedSet closedSet) {
      while (currentNode != null && currentNode.UniqueId != srcId) {
        Point2d point = GetPoint(currentNode.UniqueId);
        resultToPopulate.Insert(0, new Point((int)point.X, (int)point.Y));
        currentNode = closedSet[currentNode.ParentId];
      }
    }

    /// <summary>
    /// Names the neighbour that a recursive call came from, so that call doesn't step back to it;
    /// None lets the first call try all four directions.
    /// </summary>
    enum Way {
      None = -1,
      North = 0,
      East = 1,
      South = 2,
      West = 3
    };

    /// <summary>
    /// Gets a grid point id that is closest to given id.
    /// </summary>
    /// <param name="src">point for which the closest point will be found</param>
    /// <param name="way">information for the way of finding. not to trace back the tried points we want to skip. </param>
    /// <param name="currentDepth">current recursion depth</param>
    /// <param name="maxDepth">maximum recursion depth</param>
    /// <returns>closest grid point id</returns>
    private uint GetClosestGridPoint(uint src, Way way, int currentDepth, int maxDepth) {
      // Returns src when it has any outgoing record. Otherwise it tries the four neighbours
      // recursively and returns the found id closest to src. UInt32.MaxValue comes back when the
      // depth limit is reached, the point lies outside the bounding box, or no branch finds
      // anything. Each level fans out up to three ways, so the number of calls grows quickly with
      // maxDepth.
      if (currentDepth >= maxDepth) {
        return UInt32.MaxValue;
      }

      Point2d srcPoint = AnalyzerBase.GetPoint(src);

      if (srcPoint.X < minX || srcPoint.X > maxX || srcPoint.Y < minY || srcPoint.Y > maxY) {
        return UInt32.MaxValue;
      }

      // Only whether any record exists matters; returning on the first one ends the enumeration
      // early.
      foreach (CostRecord record in GetRecordsWithSrcId(src)) {
        return src;
      }

      // Ties keep the earlier branch because the comparisons are strict: x + 1 is tried first,
      // then x - 1, y + 1 and y - 1.
      double minDistanceSquared = Double.MaxValue;
      uint result = UInt32.MaxValue;
      uint current;

      // srcPoint is a struct copy from GetPoint. Each branch shifts it to one neighbour and shifts
      // it back, so every later branch starts again from src.
      if (way != Way.East) {
        srcPoint.X++;
        current = GetId(srcPoint.X, srcPoint.Y);
        // The neighbour at x + 1 is told it came from the west, so it won't search back to x.
        uint closestThatWay = GetClosestGridPoint(current, Way.West, currentDepth + 1, maxDepth);
        if (closestThatWay != UInt32.MaxValue) {
          double distanceSquared = IdDistanceSquared(closestThatWay, src);
          if (distanceSquared < minDistanceSquared) {
            minDistanceSquared = distanceSquared;
            result = closestThatWay;
          }
        }
        srcPoint.X--;
      }
      if (way != Way.West) {
        srcPoint.X--;
        current = GetId(srcPoint.X, srcPoint.Y);
        uint closestThatWay = GetClosestGridPoint(current, Way.East, currentDepth + 1, maxDepth);
        if (closestThatWay != UInt32.MaxValue) {
          double distanceSquared = IdDistanceSquared(src, closestThatWay);
          if (distanceSquared < minDistanceSquared) {
            minDistanceSquared = distanceSquared;
            result = closestThatWay;
          }
        }
        srcPoint.X++;
      }
      if (way != Way.North) {
        srcPoint.Y++;
        current = GetId(srcPoint.X, srcPoint.Y);
        uint closestThatWay = GetClosestGridPoint(current, Way.South, currentDepth + 1, maxDepth);
        if (closestThatWay != UInt32.MaxValue) {
          double distanceSquared = IdDistanceSquared(src, closestThatWay);
          if (distanceSquared < minDistanceSquared) {
            minDistanceSquared = distanceSquared;
            result = closestThatWay;
          }
        }
        srcPoint.Y--;
      }
      if (way != Way.South) {
        srcPoint.Y--;
        current = GetId(srcPoint.X, srcPoint.Y);
        uint closestThatWay = GetClosestGridPoint(current, Way.North, currentDepth + 1, maxDepth);
        if (closestThatWay != UInt32.MaxValue) {
          double distanceSquared = IdDistanceSquared(src, closestThatWay);
          if (distanceSquared < minDistanceSquared) {
            minDistanceSquared = distanceSquared;
            result = closestThatWay;
          }
        }
        srcPoint.Y++;
      }
      return result;
    }
  }
  #endregion
}
