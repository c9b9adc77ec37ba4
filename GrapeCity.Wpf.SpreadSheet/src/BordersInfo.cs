/*
 * Groups the per-side BorderInfo objects of a cell range and keeps them bound to a spreadsheet
 * IBorders collection. While unbound, assigned sides and the diagonal flags are only stored.
 * Reading a side rebinds its child to the matching IBorders entry, or unbinds it when this object
 * is detached, so children follow the parent's attachment. Assigning a side while attached writes
 * it through at once. Attach pushes every stored side and the diagonal settings onto a new
 * collection, then records it so later reads bind there. A single diagonal BorderInfo is mapped
 * onto the DiagonalUp or DiagonalDown entry according to the two flags and the live line styles.
 */
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet
{
  /// <summary>
  /// Defines the border of cells.
  /// </summary>
  public sealed class BordersInfo
  {
    #region fields

    /// <summary>
    /// Each side is rebound to its IBorders entry on every read of its property, not only when
    /// assigned.
    /// </summary>
    private BorderInfo _left;
    private BorderInfo _right;
    private BorderInfo _top;
    private BorderInfo _bottom;
    /// <summary>
    /// One BorderInfo serves both diagonals. The entry it binds to depends on the
    /// DiagonalUp/DiagonalDown flags in Attach, and on the live DiagonalUp line style in the
    /// getter.
    /// </summary>
    private BorderInfo _diagonal;
    private BorderInfo _insideHorizontal;
    /// <summary>
    /// No property is shown for this field. It is only written to its entry by Attach, and only
    /// when _supportInside is true.
    /// </summary>
    private BorderInfo _insideVertical;

    /// <summary>
    /// These flags are kept even while detached, so Attach can later decide which diagonal entries
    /// receive the diagonal's style.
    /// </summary>
    private bool _diagonalDown;

    private bool _diagonalUp;

    #endregion //fields

    /// <summary>
    /// Borders.
    /// </summary>
    internal GrapeCity.Spreadsheet.IBorders _borders;
    /// <summary>
    /// Workbook.
    /// </summary>
    internal GrapeCity.Spreadsheet.Workbook _workbook;

    /// <summary>
    /// Get if inside.
    /// </summary>
    internal bool _supportInside;

    /// <summary>
    /// Both must be set. The internal constructor and Attach are what make this true.
    /// </summary>
    private bool IsAttached { get { return _borders != null && _workbook != null; } }

    internal bool _supportInsideVertical = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="BordersInfo"/> class.
    /// </summary>
    public BordersInfo()
    {
    }
    
    /// <summary>
    /// Binds to an existing collection immediately, so sides assigned afterwards are written
    /// through. supportInside decides whether the inside borders are exposed and attached.
    /// </summary>
    internal BordersInfo(GrapeCity.Spreadsheet.IBorders borders, GrapeCity.Spreadsheet.Workbook workbook, bool supportInside)
    {
      _borders = borders;
      _workbook = workbook;
      _supportInside = supportInside;
    }

    /// <summary>
    /// Gets the border on the left hand side of the range of cells. 
    /// </summary>
    public BorderInfo Left { 
      get
      { 
        // Rebinding on each read keeps the child consistent with the parent. For example, after
        // the parent loses its borders, the child's _border and _workbook become null and its
        // LineStyle falls back to the stored value.
        if (_left != null)
        {
          _left._workbook = IsAttached ? _workbook : null;
          _left._border = IsAttached ? _borders[GrapeCity.Spreadsheet.BordersIndex.Left] : null;
        } 
        return _left; 
      }
      set 
      {
        // The value is stored even when detached, and Attach pushes it later. When attached, the
        // child's style and color are written to the Left entry now.
        _left = value;
        if (_left != null && IsAttached)
        {
          value.Attach(_borders[GrapeCity.Spreadsheet.BordersIndex.Left], _workbook);
        }
      }
    }

    /// <summary>
    /// Gets the border on the right hand side of the range of cells.
    /// </summary>
    public BorderInfo Right
    {
      get 
      {
        if (_right != null)
        {
          _right._workbook = IsAttached ? _workbook : null;
          _right._border = IsAttached ? _borders[GrapeCity.Spreadsheet.BordersIndex.Right] : null;
        } 
        return _right; 
      }
      set
      {
        // Same store-then-attach pattern as Left, targeting the Right entry.
        _right = value;
        if (_right != null && IsAttached)
        {
          value.Attach(_borders[GrapeCity.Spreadsheet.BordersIndex.Right], _workbook);
        }
      }
    }

    /// <summary>
    /// Gets the border at the top of the range of cells.
    /// </summary>
    public BorderInfo Top
    {
      get
      {
        if (_top != null)
        {
          _top._workbook = IsAttached ? _workbook : null;
          _top._border = IsAttached ? _borders[GrapeCity.Spreadsheet.BordersIndex.Top] : null;
        } 
        return _top; 
      }
      set
      {
        // Same pattern as Left, targeting the Top entry.
        _top = value;
        if (_top != null)
        {
          if (IsAttached)
          {
            value.Attach(_borders[GrapeCity.Spreadsheet.BordersIndex.Top], _workbook);
          }
          _top = value;
        }
      }
    }

    /// <summary>
    /// Gets the border at the bottom of the range of cells.
    /// </summary>
    public BorderInfo Bottom
    {
      get
      {
        if (_bottom != null)
        {
          _bottom._workbook = IsAttached ? _workbook : null;
          _bottom._border = IsAttached ? _borders[GrapeCity.Spreadsheet.BordersIndex.Bottom] : null;
        } 
        return _bottom; 
      }
      set
      {
        // Same pattern as Left, targeting the Bottom entry.
        _bottom = value;
        if (_bottom != null && IsAttached)
        {
          value.Attach(_borders[GrapeCity.Spreadsheet.BordersIndex.Bottom], _workbook);
        }
      }
    }

    /// <summary>
    /// Gets the border of the horizontals in the range. 
    /// </summary>
    [Browsable(false)]
    public BorderInfo InsideHorizontal
    {
      get
      {
        if (_insideHorizontal != null)
        {
          _insideHorizontal._workbook = IsAttached ? _workbook : null;
          _insideHorizontal._border = IsAttached ? _borders[GrapeCity.Spreadsheet.BordersIndex.InsideHorizontal] : null;
        } 
        // The child is rebound before this check, so it is updated even when null is returned
        // because inside borders are not supported.
        if (!_supportInside)
        {
          return null;
        }
        return _insideHorizontal;
      }
      set
      {
        // Stored even when unsupported, but only written to the InsideHorizontal entry when
        // _supportInside is true and the parent is attached.
        _insideHorizontal = value;
        if (_insideHorizontal != null && _supportInside && IsAttached)
        {
          value.Attach(_borders[GrapeCity.Spreadsheet.BordersIndex.InsideHorizontal], _workbook);
        }
      }
    }

    /// <summary>
    /// Gets the border of the diagonals in the range.
    /// </summary>
    public BorderInfo Diagonal
    {
      get
      {
        // When attached, the diagonal binds to DiagonalUp if that entry has a visible style,
        // otherwise to DiagonalDown. For example, if only DiagonalUp is drawn it binds to Up; if
        // neither is drawn it binds to Down.
        if (IsAttached)
        {
          if (_diagonal != null)
          {
            _diagonal._workbook = _workbook;
            if (_borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp].LineStyle != GrapeCity.Spreadsheet.BorderLineStyle.None)
            {
              _diagonal._border = this._borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp];
            }
            else
            {
              _diagonal._border = this._borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown];
            }
          }
        }
        else if (_diagonal != null)
        {
          _diagonal._border = null;
          _diagonal._workbook = null;
        }
        return _diagonal;
      }

      set
      {
        // Assigning while attached always writes the value's style and color to the DiagonalDown
        // entry, whatever the flags say.
        if (IsAttached && value != null)
        {
          value.Attach(_borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown], _workbook);
        }

        _diagonal = value;
      }
    }

        /// <summary>
        /// Gets a value that indicates whether the diagonal grid lines through the rang of cells.
        /// </summary>
        public bool DiagonalDown
        {
        get
        {
            return _diagonalDown;
        }

        set
        {
            // While attached, true copies the diagonal's current style (and color if set) onto
            // DiagonalDown, but only when the diagonal exists and is not None. False clears
            // DiagonalDown to None.
            if (IsAttached)
            {
                if (value)
                {
                    // Reading Diagonal rebinds it first, so the style copied is the live one. If
                    // DiagonalUp is drawn, its style is what lands on DiagonalDown.
                    if ((Diagonal != null) && (Diagonal.LineStyle != GrapeCity.Spreadsheet.BorderLineStyle.None))
                    {
                        if (Diagonal.Color != null)
                        {
                            _borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown].Color = this.Diagonal.Color.ConvertTo();
                        }
                        _borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown].LineStyle = this.Diagonal.LineStyle;
                    }
                }
                else
                {
                    _borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown].LineStyle = GrapeCity.Spreadsheet.BorderLineStyle.None;
                }
            }

            // Recorded even when detached, so Attach can apply it later.
            _diagonalDown = value;
        }
        }

        /// <summary>
        /// Gets a value that indicates whether the diagonal grid lines up through the range of cells.
        /// </summary>
        public bool DiagonalUp
        {
        get
        {
            return _diagonalUp;
        }

        set
        {
            // Mirrors DiagonalDown, acting on the DiagonalUp entry.
            if (IsAttached)
            {
                if (value)
                {
                    if ((Diagonal != null) && (Diagonal.LineStyle != GrapeCity.Spreadsheet.BorderLineStyle.None))
                    {
                        if (Diagonal.Color != null)
                        {
                            _borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp].Color = this.Diagonal.Color.ConvertTo();
                        }
                        _borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp].LineStyle = this.Diagonal.LineStyle;
                    }
                }
                else
                {
                    _borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp].LineStyle = GrapeCity.Spreadsheet.BorderLineStyle.None;
                }
            }

            _diagonalUp = value;
        }
        }

    /// <summary>
    /// Pushes every stored child onto the new collection, inside borders only when supported, then
    /// the four sides. Each child's Attach copies its current style and color before binding. Unset
    /// sides leave their entries untouched.
    /// </summary>
    internal void Attach(GrapeCity.Spreadsheet.IBorders borders, GrapeCity.Spreadsheet.Workbook workbook)
    {
      if (_supportInside)
      {
        if (_insideHorizontal != null)
          _insideHorizontal.Attach(borders[GrapeCity.Spreadsheet.BordersIndex.InsideHorizontal], workbook);
        if (_insideVertical != null)
          _insideVertical.Attach(borders[GrapeCity.Spreadsheet.BordersIndex.InsideVertical], workbook);
      }
      if (_top != null)
        _top.Attach(borders[GrapeCity.Spreadsheet.BordersIndex.Top], workbook);
      if (_right != null)
        _right.Attach(borders[GrapeCity.Spreadsheet.BordersIndex.Right], workbook);
      if (_bottom != null)
        _bottom.Attach(borders[GrapeCity.Spreadsheet.BordersIndex.Bottom], workbook);
      if (_left != null)
        _left.Attach(borders[GrapeCity.Spreadsheet.BordersIndex.Left], workbook);

      // The diagonal's LineStyle is read while it may still be bound to its previous border. A
      // previously attached diagonal therefore carries that style over, while one never attached
      // gives its stored value.
      if (_diagonal != null)
      {
        _diagonal._workbook = workbook;
        // With DiagonalDown set, Down is written, Up is also written if DiagonalUp is set, and the
        // diagonal binds to Down.
        if (this.DiagonalDown)
        {
          borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown].LineStyle = this._diagonal.LineStyle;
          if (this._diagonal.Color != null)
          {
            borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown].Color = this._diagonal.Color.ConvertTo();
          }
          if (this._diagonalUp)
          {
            borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp].LineStyle = this._diagonal.LineStyle;
            if (this._diagonal.Color != null)
            {
              borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp].Color = this._diagonal.Color.ConvertTo();
            }
          }
          _diagonal._border = borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown];
        }
        else if (_diagonalUp)
        {
          // Only DiagonalUp set: Up is written and the diagonal binds to Up.
          borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp].LineStyle = this._diagonal.LineStyle;
          if (this._diagonal.Color != null)
          {
            borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp].Color = this._diagonal.Color.ConvertTo();
          }
          _diagonal._border = borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalUp];
        }
        else
        {
          // With neither flag set, the style still goes to DiagonalDown, matching the Diagonal
          // setter's default.
          borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown].LineStyle = this._diagonal.LineStyle;
          if (this._diagonal.Color != null)
          {
            borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown].Color = this._diagonal.Color.ConvertTo();
          }
          _diagonal._border = borders[GrapeCity.Spreadsheet.BordersIndex.DiagonalDown];
        }

      }



      // Recorded last. From now on, property reads bind children to these borders and setters
      // write through.
      _borders = borders;
      _workbook = workbook;
    }
  }
}
