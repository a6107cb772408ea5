/*
 * Arranges a company's soldiers in a grid stored as soldiers[rank][file] and gives each a 2D spot.
 * The spot's x runs along the files, mirrored for a front-right commander, and its y falls back
 * one spacingY per rank. Width and depth come from a fixed width, a fixed depth or a
 * width-to-depth ratio, recomputed from the live soldier count. Soldiers join through
 * initializeSoldierData, deaths are backfilled from the rank behind, and turn and changeFormation
 * rebuild the grid and end in formUp. Spots are cached by soldier id, and moved soldiers are
 * reported through company.notifyNewPosition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RectangleFormation : FormationConstraints.Formation
{
    /// <summary>
    /// Rank and file stay -1 until the formation places the soldier; the formation rewrites them as
    /// it moves it.
    /// </summary>
    public class RectangleFormationSoldierData : FormationConstraints.SoldierData
    {
        int rank = -1;
        int file = -1;

        [Obsolete("Use the constructor with id only instead, the rank and file will be set seperately on initializaion")]
        public RectangleFormationSoldierData(long id, int rank, int file)
        {
            this.id = id;
            this.rank = rank;
            this.file = file;
        }

        public RectangleFormationSoldierData(long id)
        {
            this.id = id;
        }

        public void setRank(int rank)
        {
            this.rank = rank;
        }

        public void setFile(int file)
        {
            this.file = file;
        }

        public int getRank()
        {
            return rank;
        }

        public int getFile()
        {
            return file;
        }

        /// <summary>
        /// Firing actions need rank 0 or 1, or also rank 2 when the company's first line kneels; a
        /// bayonet charge needs rank 0; anything else is allowed. The kneel check goes through the
        /// linked soldier instance, so it must be set.
        /// </summary>
        public override bool satisfiesPositionConstraints(RedCoat.Soldier_Action action)
        {
            switch (action)
            {
                case RedCoat.Soldier_Action.make_ready:
                case RedCoat.Soldier_Action.present:
                case RedCoat.Soldier_Action.shoot:
                    return rank < 2 + (getSoldierInstance().getCompany().firstLineDoesKneel() ? 1 : 0);
                case RedCoat.Soldier_Action.charge_bayonet:
                    return rank == 0;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// widthDepthRatio holds the ratio in ratio mode and otherwise the fixed width or depth,
    /// truncated to an int by changeFormation.
    /// </summary>
    public class RectangleFormationChangeData : FormationConstraints.FormationChangeData
    {
        public RectangleFormation.WidthDepthRatioType widthDepthRatioType { get; private set; }
        public float widthDepthRatio { get; private set; }

        public RectangleFormationChangeData(WidthDepthRatioType widthDepthRatioType, float widthDepthRatio)
        {
            this.widthDepthRatioType = widthDepthRatioType;
            this.widthDepthRatio = widthDepthRatio;
        }
    }

    public enum WidthDepthRatioType { widthOnly, depthOnly, ratio }
    public enum CommanderPos { front_left, front_right }

    WidthDepthRatioType widthDepthRatioType;

    CommanderPos commanderPos;

    float widthDepthRatio;
    /// <summary>
    /// Fixed width in widthOnly mode, fixed depth in depthOnly mode; ratio mode reads
    /// widthDepthRatio instead.
    /// </summary>
    int widthDepth; 

    /// <summary>
    /// Current grid size, recomputed from the soldier count; depth is the number of ranks that
    /// should exist.
    /// </summary>
    int width;
    int depth;

    UnityEngine.Object changeFormationLock = new UnityEngine.Object();

    List<List<RectangleFormationSoldierData>> soldiers; // soldier at [rank][file] with [0][0] as point of origin
    /// <summary>
    /// Filled lazily by getAssignedSpot and overwritten by each recalculation through
    /// tryAddToCache.
    /// </summary>
    Dictionary<long, Vector2> positionCache = new Dictionary<long, Vector2>();

    /// <summary>
    /// When false, nothing is cached and getAssignedSpot recomputes on every call.
    /// </summary>
    static bool cacheSoldierPositions = true;

    /// <summary>
    /// formationStillValid is called here only to compute width and depth for initialSoldierCount;
    /// one empty list per rank is then made for initializeSoldierData to fill.
    /// </summary>
    public RectangleFormation(WidthDepthRatioType widthDepthRatioType, int widthDepth, int initialSoldierCount, CommanderPos commanderPos, Company company)
    {
        this.widthDepthRatioType = widthDepthRatioType;
        if(widthDepthRatioType == WidthDepthRatioType.ratio)
            this.widthDepthRatio = widthDepth;
        else
            this.widthDepth = widthDepth;

        this.commanderPos = commanderPos;
        this.company = company;

        formationStillValid(initialSoldierCount);

        soldiers = new List<List<RectangleFormationSoldierData>>();

        for (int i = 0; i < depth; i++)
            soldiers.Add(new List<RectangleFormationSoldierData>());
    }

    /// <summary>
    /// Like the int constructor, except a non-ratio value is truncated, so 4.9 becomes 4.
    /// </summary>
    public RectangleFormation(WidthDepthRatioType widthDepthRatioType, float widthDepthRatio, int initialSoldierCount, CommanderPos commanderPos, Company company)
    {
        this.widthDepthRatioType = widthDepthRatioType;
        if (widthDepthRatioType == WidthDepthRatioType.ratio)
            this.widthDepthRatio = widthDepthRatio;
        else
            this.widthDepth = (int) widthDepthRatio;

        this.commanderPos = commanderPos;
        this.company = company;

        formationStillValid(initialSoldierCount);

        soldiers = new List<List<RectangleFormationSoldierData>>();

        for (int i = 0; i < depth; i++)
            soldiers.Add(new List<RectangleFormationSoldierData>());
    }

    /// <summary>
    /// Puts full ranks of width in order and the remainder in the last entry, also storing the new
    /// size. Example: width 4, depth 3 and 10 soldiers give [4, 4, 2]; 8 soldiers at depth 2 give
    /// [4, 4], since the loop stops once exactly width remain.
    /// </summary>
    int[] getRankCounts(int soldierCount)
    {
        var widthAndDepth = getWidthAndDepthBySoldierCount(soldierCount);
        width = widthAndDepth[0];
        depth = widthAndDepth[1];

        var rankCounts = new int[depth];

        int depthAt = 0;
        while (soldierCount > width)
        {
            rankCounts[depthAt++] = width;
            soldierCount -= width;
        }

        rankCounts[rankCounts.Length - 1] = soldierCount;
        return rankCounts;
    }

    int[] getRankCounts(int width, int depth, int soldierCount)
    {
        var rankCounts = new int[depth];

        int depthAt = 0;
        while (soldierCount > width)
        {
            rankCounts[depthAt++] = width;
            soldierCount -= width;
        }

        rankCounts[rankCounts.Length - 1] = soldierCount;
        return rankCounts;
    }


    /// <summary>
    /// Whatever the mode, depth is recomputed at the end as the ranks needed at the chosen width.
    /// depthOnly with widthDepth 3 and 10 soldiers: width ceil(10/3) = 4, then depth ceil(10/4) =
    /// 3.
    /// </summary>
    int[] getWidthAndDepthBySoldierCount(int soldierCount)
    {
        var widthAndDepth = new int[2];
        switch (widthDepthRatioType)
        {
            case WidthDepthRatioType.widthOnly:
                widthAndDepth[0] = widthDepth;
                widthAndDepth[1] = (int)Mathf.Ceil(((float)soldierCount) / widthDepth);
                break;
            case WidthDepthRatioType.depthOnly:
                widthAndDepth[0] = (int)Mathf.Ceil(((float)soldierCount) / widthDepth);
                widthAndDepth[1] = widthDepth;
                break;
            case WidthDepthRatioType.ratio:
                int[] wD = getWidthDepthByRatio(soldierCount);
                widthAndDepth[0] = wD[0];
                widthAndDepth[1] = wD[1];
                break;
        }
        widthAndDepth[1] = (int)Mathf.Ceil(((float)soldierCount) / Mathf.Max(1, widthAndDepth[0])); // as many ranks as the soldiers fill
        return widthAndDepth;
    }

    /// <summary>
    /// Grows from 1×1, adding a file while width is below ratio times depth and a rank otherwise,
    /// until the area holds soldierCount. Ratio 2, 10 soldiers: 2×1, 2×2, 3×2, 4×2, then 4×3.
    /// </summary>
    int[] getWidthDepthByRatio(int soldierCount)
    {
        int[] wD = new int[2];
        wD[0] = 1;
        wD[1] = 1;
        while (wD[0] * wD[1] < soldierCount)
        {
            if (wD[0] < widthDepthRatio * wD[1])
                wD[0] += 1;
            else
                wD[1] += 1;
        }
        return wD;
    }

    int soldierCount()
    {
        int soldierCount = 0;
        foreach (var rank in soldiers)
            soldierCount += rank.Count;
        return soldierCount;
    }

    /// <summary>
    /// Renumbers the last rank's files 0..n-1. With calcPosition every spot is cached before any
    /// soldier is notified, so notified soldiers already read fresh spots; the spots depend on the
    /// rank's current count through the centering offset.
    /// </summary>
    void recenterLastRank(bool calcPosition)
    {
        for (int i = 0; i < soldiers[depth - 1].Count; i++)
        {
            soldiers[depth - 1][i].setFile(i);

            if(calcPosition)
                tryAddToCache(soldiers[depth - 1][i].getID(), calcAssignedSpot(soldiers[depth - 1][i]));
        }

        if (!calcPosition)
            return;

        for (int i = 0; i < soldiers[depth - 1].Count; i++)
            company.notifyNewPosition(soldiers[depth - 1][i].getID());
    }

    /// <summary>
    /// Offset, in spacings, of file 0: 1, plus half the empty places in the last rank to center it,
    /// and rank 1 is set to a whole number plus 0.5 to stagger it. Width 10 with 6 in the last rank
    /// gives 3; an ordinary rank 1 gives 1.5.
    /// </summary>
    float getSpaceOffsetOfLineBegin(int rank)
    {
        float spaceOffset = 1;
        if (rank == depth - 1)
        {
            spaceOffset += ((float) width - soldiers[rank].Count) / 2.0f;
        }

        if (rank == 1)
            spaceOffset = ((int) spaceOffset) + 0.5f;
        return spaceOffset;
    }

    /// <summary>
    /// The soldier is removed from the list named by its stored rank, or searched for in every rank
    /// if absent there, before insertion. Removing first lets a soldier be moved to its own index
    /// just to refresh its spot.
    /// </summary>
    void setNewPosition(RectangleFormationSoldierData soldier, int newRank, int newFile, bool calcPosition)
    {
        if (soldier.getRank() != -1 && !soldiers[soldier.getRank()].Remove(soldier))
        {
            foreach (var rank in soldiers)
                rank.Remove(soldier);
        }

        if (newFile > soldiers[newRank].Count) // There are gaps
            Debug.LogError("Could not reach assigned spot for soldier because the rank is insufficiently filled up!");
        else
            soldiers[newRank].Insert(newFile, soldier);

        soldier.setRank(newRank);
        soldier.setFile(newFile);

        if (calcPosition)
            tryAddToCache(soldier.getID(), calcAssignedSpot(soldier));
    }

    /// <summary>
    /// Example: rank 2, file 3, offset 3 and spacing 0.8 give (4.8, -1.6) front-left and (-4.8,
    /// -1.6) front-right.
    /// </summary>
    Vector2 calcAssignedSpot(RectangleFormationSoldierData soldier)
    {
        return new Vector2((getSpaceOffsetOfLineBegin(soldier.getRank()) + soldier.getFile()) * spacingX * (commanderPos == CommanderPos.front_right ? -1:1), -soldier.getRank() * spacingY);
    }


    /// <summary>
    /// Appends to the first rank holding fewer than width soldiers, refreshing that rank first
    /// (recentering if it is the last); throws when every rank is full.
    /// </summary>
    void findNewSpot(RectangleFormationSoldierData soldier, bool calcPosition)
    {
        for (int i = 0; i < soldiers.Count; i++)
        {
            if (soldiers[i].Count < width)
            {
                resetRankPositions(-1, i, calcPosition);
                setNewPosition(soldier, i, soldiers[i].Count, calcPosition);
                return;
            }
        }
        throw new System.Exception("Couldn't find new spot for soldier!");
    }

    /// <summary>
    /// Used by the turn rebuilds: appends without refreshing the rank or caching, leaving spots to
    /// formUp.
    /// </summary>
    void findNewSpot(RectangleFormationSoldierData soldier)
    {
        for (int i = 0; i < soldiers.Count; i++)
        {
            if (soldiers[i].Count < width)
            {
                setNewPosition(soldier, i, soldiers[i].Count, false);
                return;
            }
        }
        throw new System.Exception("Couldn't find new spot for soldier!");
    }

    /// <summary>
    /// Refreshes one rank and notifies the company for each soldier touched, even when calcPosition
    /// is false. The last rank is always recentered; file -1 covers the whole rank; otherwise
    /// front-left runs from file to the end and front-right from file down to 0.
    /// </summary>
    void resetRankPositions(int file, int rank, bool calcPosition)
    {
        if(rank == depth -1)
        {
            recenterLastRank(calcPosition);
            return;
        }

        if (file == -1)
        {
            for (int i = 0; i < soldiers[rank].Count; i++)
            {
                setNewPosition(soldiers[rank][i], rank, i, calcPosition);
                company.notifyNewPosition(soldiers[rank][i].getID());
            }
            return;
        }

        if (commanderPos == CommanderPos.front_left)
        {
            for (int i = file; i < soldiers[rank].Count; i++)
            {
                setNewPosition(soldiers[rank][i], rank, i, calcPosition);
                company.notifyNewPosition(soldiers[rank][i].getID());
            }
            return;
        }

        // else
        for (int i = file; i >= 0; i--)
        {
            setNewPosition(soldiers[rank][i], rank, i, calcPosition);
            company.notifyNewPosition(soldiers[rank][i].getID());
        }
    }

    /// <summary>
    /// New lists over the same soldier data objects, so turn can clear and rebuild soldiers while
    /// reading the old layout.
    /// </summary>
    List<List<RectangleFormationSoldierData>> copySoldiersWithReference()
    {
        var ret = new List<List<RectangleFormationSoldierData>>();
        foreach (var rank in soldiers)
        {
            var list = new List<RectangleFormationSoldierData>();
            foreach (var soldier in rank)
                list.Add(soldier);

            ret.Add(list);
        }

        return ret;
    }

    protected override void switchCameraToNextSoldier(CameraFollow camera)
    {
    }

    /// <summary>
    /// Swaps fixed-width and fixed-depth modes keeping widthDepth, or inverts the ratio, then
    /// resizes for the current count; it must run before soldiers is cleared. widthOnly 4 with 10
    /// soldiers is 4×3; as depthOnly 4 it becomes width 3, depth 4.
    /// </summary>
    void rotateVariablesAround90Degrees()
    {
        if(widthDepthRatioType == WidthDepthRatioType.depthOnly)
        {
            widthDepthRatioType = WidthDepthRatioType.widthOnly;
            var widthAndDepth = getWidthAndDepthBySoldierCount(soldierCount());
            width = widthAndDepth[0];
            depth = widthAndDepth[1];
            return;
        }
        if (widthDepthRatioType == WidthDepthRatioType.widthOnly)
        {
            widthDepthRatioType = WidthDepthRatioType.depthOnly;
            var widthAndDepth = getWidthAndDepthBySoldierCount(soldierCount());
            width = widthAndDepth[0];
            depth = widthAndDepth[1];
            return;
        }

        widthDepthRatio = 1/widthDepthRatio;

        var w_d = getWidthAndDepthBySoldierCount(soldierCount());
        width = w_d[0];
        depth = w_d[1];
    }

    /// <summary>
    /// Behind rank depth-2 the file is shifted by the last rank's centering gap end = ceil((width -
    /// lastCount)/2), clamping to its first or last soldier. Width 10 with 6 behind: end 2, so file
    /// 0 → 0, file 5 → 3, file 9 → 5. Other ranks use the same file; a bad index is logged and
    /// gives null.
    /// </summary>
    RectangleFormationSoldierData getSoldierBehind(int rank, int file)
    {
        try
        {
            if (rank == depth - 2)
            {
                var end = (int)Mathf.Ceil(0.5f * (width - soldiers[rank + 1].Count));

                if (file < end)
                    return soldiers[rank + 1][0];
                if(file >= width - end)
                    return soldiers[rank + 1][soldiers[rank + 1].Count - 1];
                return soldiers[rank + 1][file - end];
            }

            return soldiers[rank + 1][file];

        } catch(ArgumentOutOfRangeException)
        {
            Debug.LogError("Error: " + rank + ", " + file + ", " + depth + ", " + width);
            return null;
        }
        
    }

    /// <summary>
    /// True only when width and depth are unchanged; on false the fields already hold the new size,
    /// so callers reshape the lists.
    /// </summary>
    bool formationStillValid(int soldierCount)
    {
        int[] newDims = getWidthAndDepthBySoldierCount(soldierCount);
        if (width == newDims[0] && depth == newDims[1])
            return true;
        width = newDims[0];
        depth = newDims[1];
        return false;
    }

    /// <summary>
    /// Each rank is iterated through an array copy, so the action may remove and reinsert soldiers
    /// in it.
    /// </summary>
    void doForEachSoldier(Action<RectangleFormationSoldierData> action)
    {
        foreach (var rank in soldiers)
            foreach (var soldier in rank.ToArray())
                action(soldier);
    }

    void tryAddToCache(long id, Vector2 position)
    {
        if(cacheSoldierPositions)
        {
            if (positionCache.ContainsKey(id))
                positionCache[id] = position;
            else
                positionCache.Add(id, position);
        }
        
    }

    /// <summary>
    /// Cache hit first; otherwise computes from the stored rank and file and caches it.
    /// </summary>
    public override Vector2 getAssignedSpot(FormationConstraints.SoldierData soldier)
    {
        Vector2 position;
        if (positionCache.TryGetValue(soldier.getID(), out position))
            return position;

        position = calcAssignedSpot((RectangleFormationSoldierData)soldier);
        tryAddToCache(soldier.getID(), position);
        return position;
    }

    /// <summary>
    /// The spot is left for the first getAssignedSpot call; adding more soldiers than the ranks can
    /// hold makes findNewSpot throw.
    /// </summary>
    public override FormationConstraints.SoldierData initializeSoldierData(long id)
    {
        RectangleFormationSoldierData newSoldier = new RectangleFormationSoldierData(id);
        findNewSpot(newSoldier, false);
        return newSoldier;
    }

    /// <summary>
    /// The soldier behind first frees its own slot, recursively back to the last rank, then steps
    /// into this rank and file and is reported. Only the last rank loses a member, and it is
    /// recentered; each soldier displaced by an insert is removed when it steps forward in turn.
    /// </summary>
    void notifyFreePosition(RectangleFormationSoldierData soldier)
    {
        if(soldier.getRank() != depth - 1)
        {
            var rank = soldier.getRank();
            var file = soldier.getFile();
            var soldierToMove = getSoldierBehind(rank, file);
            notifyFreePosition(soldierToMove);
            setNewPosition(soldierToMove, rank, file, true);
            company.notifyNewPosition(soldierToMove.getID());
            return;
        }

        soldiers[soldier.getRank()].Remove(soldier);
        recenterLastRank(true);
    }

    /// <summary>
    /// Backfills the dead soldier's slot and stops if the size still fits the new count. Otherwise
    /// it adds missing rank lists, moves anyone outside width or depth into the first rank with
    /// room, drops emptied ranks and refreshes the rest. widthOnly 4 going from 9 to 8 soldiers
    /// drops depth from 3 to 2, removing the emptied third list.
    /// </summary>
    public override void notifyDeath(FormationConstraints.SoldierData soldier) 
    {
        lock(soldiers)
        {
            soldiers[((RectangleFormationSoldierData)soldier).getRank()].Remove((RectangleFormationSoldierData)soldier);
            notifyFreePosition((RectangleFormationSoldierData)soldier);

            if (formationStillValid(soldierCount()))
                    return;

            for (int i = soldiers.Count; i < depth; i++)
                soldiers.Add(new List<RectangleFormationSoldierData>());

            Action<RectangleFormationSoldierData> relocateSoldier = (RectangleFormationSoldierData remaining) =>
            {
                if (remaining.getRank() >= depth || remaining.getFile() >= width)
                {
                    findNewSpot(remaining, true);
                    company.notifyNewPosition(remaining.getID());
                }
            };

            doForEachSoldier(relocateSoldier);

            for (int i = 0; i < soldiers.Count; i++)
            {
                // The decrement keeps i on the list that slides into the removed index.
                if (soldiers[i].Count == 0)
                    soldiers.RemoveAt(i--);
                else
                    resetRankPositions(-1, i, true);
            }
        }
    }

    /// <summary>
    /// turn and changeFormation call this last while holding the same lock, which C# lets one
    /// thread re-enter.
    /// </summary>
    public override void formUp() 
    {
        lock (soldiers)
        {
            Action<RectangleFormationSoldierData> updatePosition = (RectangleFormationSoldierData soldier)
                =>
            {
                setNewPosition(soldier, soldier.getRank(), soldier.getFile(), true);
                company.notifyNewPosition(soldier.getID());
            };
            doForEachSoldier(updatePosition);
        }
    }

    /// <summary>
    /// length is the corner-to-corner span of the grid: width 4, depth 3, spacing 0.8 give √(2.4² +
    /// 1.6²) ≈ 2.88. A front-right commander mirrors x, so the XOR flips which end of the front
    /// rank counts as left; that rank must hold soldiers with linked instances.
    /// </summary>
    public override void getAnglePoint(out Vector3 anglePoint, out float length, bool left) 
    {
        lock (soldiers)
        {
            length = new Vector2((width - 1) * spacingX, (depth - 1) * spacingY).magnitude;
            if (left ^ (commanderPos == CommanderPos.front_right))
            {
                anglePoint = soldiers[0][0].getSoldierInstance().transform.position;
                return;
            }
            anglePoint = soldiers[0][soldiers[0].Count - 1].getSoldierInstance().transform.position;
        }
    }
    /// <summary>
    /// Rank -1 on every soldier makes the rebuild's setNewPosition skip removal from the lists
    /// about to be cleared. Order matters: snapshot, resize while soldiers are still counted,
    /// clear, rebuild, then formUp to compute every spot.
    /// </summary>
    public override Vector3 turn(FormationConstraints.Eyes direction) 
    {
        lock (soldiers)
        {
            
            var shift = Vector3.zero;
            if (direction == FormationConstraints.Eyes.left || direction == FormationConstraints.Eyes.right)
            {
                Action<RectangleFormationSoldierData> reference = (RectangleFormationSoldierData soldier) =>
                {
                    soldier.setRank(-1);
                };

                doForEachSoldier(reference);

                var oldFormation = copySoldiersWithReference();

                rotateVariablesAround90Degrees();

                var oldSoldierCount = soldierCount();

                soldiers.Clear();

                // These pairings rebuild by reading old files from the highest down; the others
                // read from file 0 up.
                if ((commanderPos == CommanderPos.front_left && direction == FormationConstraints.Eyes.right) ||
                    (commanderPos == CommanderPos.front_right && direction == FormationConstraints.Eyes.left))
                {
                    rotatedFormationWithDifferentDirections(oldFormation, oldSoldierCount);
                    // With spacing 0.8 and a rotated depth of 4, front-left gives (3.2, 0, 0.8).
                    if(commanderPos == CommanderPos.front_left)
                        shift = new Vector3(spacingX * depth, 0, spacingY * 1);
                    else
                        shift = new Vector3(spacingX * -depth, 0, spacingY * 1);
                    
                }
                else
                {
                    rotatedFormationWithSameDirections(oldFormation, oldSoldierCount);
                    if (commanderPos == CommanderPos.front_left)
                        shift = new Vector3(spacingX * 1, 0, spacingY * -width);
                    else
                        shift = new Vector3(spacingX * -1, 0, spacingY * -width);
                }

                formUp();
            }
            return shift;
        }
    }


    /// <summary>
    /// Each old file becomes a new rank. width is already the rotated value, and width - 1 indexes
    /// the old last rank, which is taken as aligned to the high-file end: with 4 in front and 2
    /// behind, front files 3 and 2 match last-rank indices 1 and 0.
    /// </summary>
    void rotatedFormationWithDifferentDirections(List<List<RectangleFormationSoldierData>> oldFormation, int oldSoldierCount)
    {
        var oldWidth = width;

        for (int i = oldFormation[0].Count - 1; i >= oldFormation[0].Count - oldFormation[oldWidth - 1].Count; i--)
        {
            soldiers.Add(new List<RectangleFormationSoldierData>());
            for (int j = 0; j < oldWidth; j++)
                findNewSpot(oldFormation[j][j == oldWidth - 1 ? i - (oldFormation[0].Count - oldFormation[oldWidth - 1].Count) : i]);
        }

        // Leftover files exist only in the old front ranks, so passes read old ranks below width -
        // 1, open a new rank list, let findNewSpot place each soldier in the first rank with room,
        // and stop once the rebuilt count equals oldSoldierCount.
        int[] last = { 0, oldFormation[0].Count - oldFormation[oldWidth - 1].Count };

        do
        {
            int file = last[1];
            int rank = 0;
            soldiers.Add(new List<RectangleFormationSoldierData>());
            
            // till width
            for (; rank < last[0]; rank++)
            {
                Debug.Log("2 Rank: " + rank + ", File: " + file);
                findNewSpot(oldFormation[rank][rank == oldWidth - 1 ? file - (oldFormation[0].Count - oldFormation[oldWidth - 1].Count) : file]);
                if (oldSoldierCount == soldierCount())
                    break;
            }

            if (oldSoldierCount == soldierCount())
                break;

            if(rank == 0) // rank - width - 1
            {
                file -= 1;
                for (; rank < oldWidth - 1; rank++)
                {
                    findNewSpot(oldFormation[rank][rank == oldWidth - 1 ? file - (oldFormation[0].Count - oldFormation[oldWidth - 1].Count) : file]);
                    if (oldSoldierCount == soldierCount())
                        break;
                }

                if (oldSoldierCount == soldierCount())
                    break;
            }

            file -= 1;
            rank -= 1;

            last = new int[] { rank, file };

            for (; rank < oldWidth - 1; rank++)
            {
                findNewSpot(oldFormation[rank][rank == oldWidth - 1 ? file - (oldFormation[0].Count - oldFormation[oldWidth - 1].Count) : file]);
                if (oldSoldierCount == soldierCount())
                    break;
            }

        } while (oldSoldierCount != soldierCount()) ;
    }

    /// <summary>
    /// Mirror of the other rebuild: old files are read from 0 up, each new rank filled from the old
    /// last rank forward, with the old last rank taken as aligned to file 0.
    /// </summary>
    void rotatedFormationWithSameDirections(List<List<RectangleFormationSoldierData>> oldFormation, int oldSoldierCount)
    {
        var oldWidth = width;
        for (int i = 0; i < oldFormation[oldWidth - 1].Count; i++)
        {
            soldiers.Add(new List<RectangleFormationSoldierData>());
            for (int j = oldWidth - 1; j >= 0; j--)
                findNewSpot(oldFormation[j][i]);
        }

        int[] last = { 0, oldFormation[oldWidth - 1].Count - 1 };

        do
        {
            int file = last[1];
            int rank = 0;
            soldiers.Add(new List<RectangleFormationSoldierData>());

            // till width
            for (; rank < last[0]; rank++)
            {
                findNewSpot(oldFormation[rank][file]);
                if (oldSoldierCount == soldierCount())
                    break;
            }

            if (oldSoldierCount == soldierCount())
                break;


            if (rank == 0) // rank - width - 1
            {
                file += 1;
                for (; rank < oldWidth - 1; rank++)
                {
                    findNewSpot(oldFormation[rank][file]);
                    if (oldSoldierCount == soldierCount())
                        break;
                }
                if (oldSoldierCount == soldierCount())
                    break;
            }


            file += 1;
            rank -= 1;

            last = new int[] { rank, file };

            for (; rank < oldWidth - 1; rank++)
            {
                findNewSpot(oldFormation[rank][file]);
                if (oldSoldierCount == soldierCount())
                    break;
            }
        } while (oldSoldierCount != soldierCount()) ;
    }

    /// <summary>
    /// Only an exact RectangleFormationChangeData is accepted. After resizing and adding missing
    /// lists, soldiers past the new width, or in ranks past the new depth, are moved by
    /// findNewSpot, and formUp then recomputes every spot.
    /// </summary>
    public override void changeFormation(FormationConstraints.FormationChangeData fcd)
    {
        lock (soldiers)
        {
            if (fcd.GetType() != typeof(RectangleFormationChangeData))
            {
                Debug.LogWarning("Called RectangleFormation.changeFormation() with invalid formationChangeData instance!");
                return;
            }
            var rCd = (RectangleFormationChangeData)fcd;
            widthDepthRatioType = rCd.widthDepthRatioType;
            if (rCd.widthDepthRatioType == WidthDepthRatioType.ratio)
                widthDepthRatio = rCd.widthDepthRatio;
            else
                widthDepth = (int)rCd.widthDepthRatio;

            formationStillValid(soldierCount());

            for (int i = soldiers.Count; i < depth; i++)
                soldiers.Add(new List<RectangleFormationSoldierData>());

            for (int rank = 0; rank < soldiers.Count; rank++)
            {
                var file = rank < depth ? width : 0;
                // The same index is read again because the move removes that soldier and the next
                // slides in; the rank shrinks each pass since the target rank must have room.
                while (file < soldiers[rank].Count)
                {
                    var soldier = soldiers[rank][file];
                    findNewSpot(soldier, true);
                    company.notifyNewPosition(soldier.getID());
                }
            }
            formUp();
        }
    }

    /// <summary>
    /// Integer halves of the grid size, x negative for front-left: width 5, depth 3 give (-2, 0, 1)
    /// front-left and (2, 0, 1) front-right.
    /// </summary>
    public override Vector3 getCommanderOffset()
    {
        return new Vector3(((commanderPos == CommanderPos.front_left) ? -1 : 1) * (width / 2), 0, depth / 2);
    }
}
