using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Grid router for belts. It works on the x/z plane, and the search area is limited to a box around
/// the start and end points.
/// </summary>
public class PathFinder
{
    Dictionary<Vector3Int, CellProperties> gridOccupancy;
    Dictionary<Vector3, ConnPointProperties> connsOccupancy;
    Vector3Int minGridBound;
    Vector3Int maxGridBound;
    FactoryManager factoryManager;

    bool ignoreBelts;
    int maxPfqCellsToCheckSize;

    int turnPenalty;
    int turnMultiplier;

    #region classes
    //Struct wrapping pathFinding data on a cell on the grid
    struct pfCell
    {
        public Vector3Int pos;
        public float fCost; //startToNodeCost
        public float gCost; //nodeToEndCost
        public float hCost; //gCost + fCost
        public Vector3Int connection; //prevChosenNode

        public pfCell(Vector3Int _pos)
        {
            pos = _pos;

            fCost = float.MaxValue;
            gCost = float.MaxValue;
            hCost = float.MaxValue;

            connection = new();
        }
    }
    public struct CellWithConns
    {
        public Vector3Int pos;
        public ConnectionType[] connTypes;

        public CellWithConns(Vector3Int _pos)
        {
            pos = _pos;

            connTypes = new ConnectionType[] { ConnectionType.none, ConnectionType.none, ConnectionType.none, ConnectionType.none };
        }
    }
    /// <summary>
    /// Each entry is a move from pos into the cell to. Checked entries are keyed by the (pos, to)
    /// pair, so the same cell entered from different directions is tracked separately.
    /// </summary>
    struct pfqCell
    {
        public Vector3Int pos;
        public Vector3Int from;
        public Vector3Int to;
        public int fCost; //Takes into account turning costly cells and negative costly cells
        public int gCost; //Calculates total distance required (+ or -), doesn't take into account turn cost or negative cost
        public int hCost; //Order cost at which it will be checked
    }
    #endregion

    public List<Vector3Int> finalPath = new List<Vector3Int>();
    public List<CellWithConns> finalPathWithConns = new List<CellWithConns>();

    #region traditional pathfinding 
    private List<Vector3Int> cellsToSearch = new List<Vector3Int>();
    private List<Vector3Int> searchedCells = new List<Vector3Int>();
    private Dictionary<Vector3Int, pfCell> cells = new Dictionary<Vector3Int, pfCell>();

    #endregion traditional

    #region quick search pathfinding
    private Dictionary<(Vector3Int, Vector3Int), pfqCell> pfqCellsChecked = new();
    private List<pfqCell> pfqCellsToCheck = new();
    #endregion quick search

    //Area defined to search
    Vector3Int minLimits = Vector3Int.zero;
    Vector3Int maxLimits = Vector3Int.zero;
    //Minimum distances to travel not over the origin & destiny
    int minHorizontalDistance = 32; //33 is around C&C size and 33 is plenty for extractors
    int minVerticalDistance = 18;   //19 for around the same reasons plus 4 to avoid total pathblocking

    public PathFinder(FactoryManager _factoryManager, int _turnPenalty = 9, int _turneMultiplier = 4)
    {
        factoryManager = _factoryManager;

        gridOccupancy = _factoryManager.gridOccupancy;
        connsOccupancy = _factoryManager.connsOccupancy;
        minGridBound = _factoryManager.minGridBound;
        maxGridBound = _factoryManager.maxGridBound;

        turnPenalty = _turnPenalty;
        turnMultiplier = _turneMultiplier;
    }

    /// <summary>
    /// Expands the step from _originCell into _newCell. It tries continuing straight, or turning
    /// either way (turns cost _turnCost more). It never goes back. Only candidates that pfqTryAdd
    /// accepts are returned.
    /// </summary>
    pfqCell[] PFQCheckNewCell(Vector3Int _originCell, Vector3Int _newCell, Vector3Int _finalDestCell, int _fCostOrigin, int _gCostOrigin, int _moveCost = 1, int _turnCost = 9)
    {
        List<pfqCell> cellList = new List<pfqCell> { };
        int deltaX = _newCell.x - _originCell.x;
        int deltaZ = _newCell.z - _originCell.z;

        if (deltaX == 0) //coming from + or -z direction, the rest are checked for all cases
        {
            Vector3Int nextCell = _newCell;
            // Repeats the same z step, which cannot be zero because deltaX is zero.
            nextCell.z += deltaZ; //add reference z to avoid 0 move or back track

            if (pfqIsValidCell(nextCell))
            {
                pfqCell tempCell = new pfqCell { to = nextCell, from = _originCell, pos = _newCell ,fCost = _fCostOrigin + _moveCost,
                    gCost = Distance(nextCell, _finalDestCell) * _moveCost };
                tempCell.hCost = tempCell.fCost + tempCell.gCost;

                if( pfqTryAdd(tempCell)) { cellList.Add(tempCell); }
            }
            //+ x dir
            nextCell = _newCell;
            nextCell.x += 1;
            if (pfqIsValidCell(nextCell)) 
            {
                pfqCell tempCell = new pfqCell { to = nextCell, from = _originCell, pos = _newCell,fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(nextCell, _finalDestCell) * _moveCost};
                tempCell.hCost = tempCell.fCost + tempCell.gCost;

                if( pfqTryAdd(tempCell)) { cellList.Add(tempCell); }
            }
            //- x dir
            nextCell.x -= 2;
            if (pfqIsValidCell(nextCell)) 
            {
                pfqCell tempCell = new pfqCell { to = nextCell, from = _originCell, pos = _newCell,fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(nextCell, _finalDestCell) * _moveCost};
                tempCell.hCost = tempCell.fCost + tempCell.gCost; 
                
                if (pfqTryAdd(tempCell)) { cellList.Add(tempCell); }
            }
        }
        else//delta x != 0
        {
            Vector3Int nextCell = _newCell;
            nextCell.x += deltaX;

            if (pfqIsValidCell(nextCell))
            {
                pfqCell tempCell = new pfqCell
                {
                    to = nextCell,
                    from = _originCell,
                    pos = _newCell,
                    fCost = _fCostOrigin + _moveCost,
                    gCost = Distance(nextCell, _finalDestCell) * _moveCost
                };
                tempCell.hCost = tempCell.fCost + tempCell.gCost;

                if (pfqTryAdd(tempCell)) { cellList.Add(tempCell); }
            }
            //+ z dir
            nextCell = _newCell;
            nextCell.z += 1;
            if (pfqIsValidCell(nextCell))
            {
                pfqCell tempCell = new pfqCell
                {
                    to = nextCell,
                    from = _originCell,
                    pos = _newCell,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(nextCell, _finalDestCell) * _moveCost
                };
                tempCell.hCost = tempCell.fCost + tempCell.gCost;

                if (pfqTryAdd(tempCell)) { cellList.Add(tempCell); }
            }
            //- z dir
            nextCell.z -= 2;
            if (pfqIsValidCell(nextCell))
            {
                pfqCell tempCell = new pfqCell
                {
                    to = nextCell,
                    from = _originCell,
                    pos = _newCell,
                    fCost = _fCostOrigin + _moveCost + _turnCost,
                    gCost = Distance(nextCell, _finalDestCell) * _moveCost
                };
                tempCell.hCost = tempCell.fCost + tempCell.gCost;

                if (pfqTryAdd(tempCell)) { cellList.Add(tempCell); }
            }
        }


        return cellList.ToArray();
    }

    //Board limit checking. Not in occupied but also belts if indicated
    bool pfqIsValidCell(Vector3Int _cell)
    {
        if ( _cell.z < minLimits.z || _cell.z > maxLimits.z 
            || _cell.x < minLimits.x || _cell.x > maxLimits.x) 
        { return false; }

        CellProperties cellProps = factoryManager.RefreshInputOutputAtGridPosition(_cell);
        // Refreshing the cell keeps the check in step with the current factory state.
        if (cellProps.isFree || (ignoreBelts && cellProps.isBelt)) { return true; }
        return false;
    }

    //Currently replaces / checked next time the unfavourable value shows up
    bool pfqTryAdd(pfqCell _cellToAdd)
    {
        if (pfqCellsChecked.TryGetValue((_cellToAdd.pos, _cellToAdd.to), out pfqCell oldValue))
        {
            if (oldValue.fCost > _cellToAdd.fCost) 
            { 
                pfqCellsChecked[(_cellToAdd.pos, _cellToAdd.to)]= _cellToAdd; 
                return true;
            }
            return false;
        }
        else
        {
            pfqCellsChecked.Add((_cellToAdd.pos, _cellToAdd.to), _cellToAdd);
            return true;
        }
    }
    
    /// <summary>
    /// !Call first for an update on factory obstacles!, Quicksearch algorithm to find a path between two points
    /// </summary>
    /// <param name="_startPos"></param>
    /// <param name="_endPos"></param>
    /// <param name="_moveCost"></param>
    /// <param name="_turnCost"></param>
    /// <param name="_ignoreBelts"></param>
    /// <param name="_startDirection"> -1 h at first, 1 v at first, else x dist determines dir</param>
    /// <param name="_maxPfqCellsToCheckSize"> Maximum size of list for cell checking. Allows for bigger distances or complicated paths</param>
    public void findPathQuickSearch(Vector3Int _startPos, Vector3Int _endPos, int _moveCost = 1, int _turnCost = -1, 
        bool _ignoreBelts = false, int _startDirection = 0, int _maxPfqCellsToCheckSize = 1000)
    {
        turnPenalty = _turnCost > 0 ? _turnCost : turnPenalty;
        int maxAmountofIters = 0;

        bool pathFound = false;
        pfqCell finalCell = new pfqCell();
        
        finalPath.Clear();
        finalPathWithConns.Clear();
        pfqCellsToCheck.Clear();
        pfqCellsChecked.Clear();

        ignoreBelts = _ignoreBelts;
        maxPfqCellsToCheckSize = _maxPfqCellsToCheckSize;
        
        minLimits = Vector3Int.Min(_startPos, _endPos);
        maxLimits = Vector3Int.Max(_startPos, _endPos);

        // Widens a narrow box symmetrically so there is room to detour. For example, a span of 10
        // is widened by (32-10)/2 = 11 on each side. The result is clamped to the grid bounds.
        if (maxLimits.x - minLimits.x < minHorizontalDistance) 
        {
            int proportionalShift = (minHorizontalDistance - (maxLimits.x - minLimits.x)) / 2;
            maxLimits.x = Mathf.Min(maxLimits.x + proportionalShift, maxGridBound.x);
            minLimits.x = Mathf.Max(minLimits.x - proportionalShift, minGridBound.x);
        }
        if (maxLimits.z - minLimits.z < minVerticalDistance) 
        {
            int proportionalShift = (minVerticalDistance - (maxLimits.z - minLimits.z)) / 2;
            maxLimits.z = Mathf.Min(maxLimits.z + proportionalShift, maxGridBound.z);
            minLimits.z = Mathf.Max(minLimits.z - proportionalShift, minGridBound.z);
        }

        int distX = _endPos.x - _startPos.x;
        int distZ = _endPos.z - _startPos.z;

        if (_startDirection == 0)
        {
            //If nothing is indicated, start in direction with the longest diference
            _startDirection = Mathf.Abs(distX) > Mathf.Abs(distZ) ? -1 : 1;
        }

        //START PATHFINDER
        //find first & new
        //The first cell is taken towards the target in x when starting horizontally, otherwise towards it in z,
        //falling back to the opposite z direction and lastly to the opposite x direction, then the other x side
        Vector3Int firstCell = _startPos;
        // If none of the candidate first cells is valid, the method returns before any search is
        // done.
        bool isValidcell = false;

        if(_startDirection == -1 && distX != 0)
        {
            firstCell.x += (distX < 0 ? -1 : 1);
            isValidcell = pfqIsValidCell(firstCell);
        }
        if (!isValidcell)
        {
            firstCell = _startPos;
            // The z step is +1 when distZ is 0, so vertical starts on the same row still move.
            firstCell.z += (distZ < 0 ? -1 : 1);
            isValidcell = pfqIsValidCell(firstCell);
        }
        if (!isValidcell)
        {
            firstCell = _startPos;
            firstCell.z += (distZ < 0 ? 1 : -1);
            isValidcell = pfqIsValidCell(firstCell);
        }
        if (!isValidcell)
        {
            firstCell = _startPos;
            firstCell.x += (distX < 0 ? 1 : -1);
            isValidcell = pfqIsValidCell(firstCell);
        }
        if (!isValidcell)
        {
            firstCell = _startPos;
            // The other x side: +x when distX is 0, and the side toward the target after a vertical start.
            firstCell.x += (distX < 0 ? -1 : 1);
            isValidcell = pfqIsValidCell(firstCell);
        }

        if( !isValidcell ) { return; }

        pfqCell[] firstCells = PFQCheckNewCell(_startPos, firstCell, _endPos, 0, 
            (Distance(_startPos, _endPos) * _moveCost),
            _moveCost, turnPenalty);
        if(firstCells.Length == 0) { return; }

        foreach (pfqCell cell in firstCells)
        {
            if (cell.pos == _endPos) { pathFound = true; finalCell = cell; }
            pfqCellsToCheck.Add(cell);
        }
        
        int cheksPerformed = 0;
        //Keep computing new
        while (pfqCellsToCheck.Count > 0 && !pathFound)
        {
            cheksPerformed++;

            // The cell with the lowest hCost is expanded first; among equal costs, the one added first.
            pfqCellsToCheck = pfqCellsToCheck.OrderBy(c => c.hCost).ToList();
            pfqCell cellPrev = pfqCellsToCheck[0];

            pfqCellsToCheck.RemoveAt(0);
            pfqCell[] nextCells = PFQCheckNewCell(cellPrev.pos, cellPrev.to, _endPos, cellPrev.fCost, cellPrev.gCost,
                _moveCost, turnPenalty);
            if (nextCells.Length == 0) { continue; }

            foreach (pfqCell nextCell in nextCells)
            {
                // The search stops once the end cell has been reached. The path is not guaranteed
                // to be the cheapest one.
                if (nextCell.pos == _endPos) { pathFound = true; finalCell = nextCell; }
                pfqCellsToCheck.Add(nextCell);
            }
            // Throws instead of returning when the frontier grows past the limit. Callers must
            // catch this for long or complicated routes.
            if (pfqCellsToCheck.Count > maxPfqCellsToCheckSize) { throw new System.Exception(string.Format("List too big. Max size: {0}; list size: {1}", maxPfqCellsToCheckSize, pfqCellsToCheck.Count)); }
            if(maxAmountofIters < pfqCellsToCheck.Count) { maxAmountofIters = pfqCellsToCheck.Count; }
        }

        if (pathFound) 
        {
            finalPath.Add(finalCell.pos);
            // Walks back through the (from, pos) keys. This relies on each predecessor's entry
            // still being present in pfqCellsChecked.
            while (finalCell.from != _startPos)
            {
                finalPath.Add(finalCell.from);
                finalCell = pfqCellsChecked[(finalCell.from, finalCell.pos)];
            }
            finalPath.Add(finalCell.from);
        }
    }

    /// <summary>
    /// Manhattan distance on x/z; y is ignored.
    /// </summary>
    int Distance(Vector3Int _orig, Vector3Int _dest)
    {
        return Mathf.Abs(_orig.x - _dest.x) + Mathf.Abs(_orig.z - _dest.z);
    }
}
