/// <summary>
/// Stores a source, a target and an AdjacencyMode, Normal unless given. RelationCollection reads
/// Normal as source to target, Reverse as target to source, and Combine as both directions.
/// </summary>
internal class Relation : IRelation
{
    private object _source;
    private object _target;
    private AdjacencyMode _kind;

    public Relation(object from, object to) : this(from, to, AdjacencyMode.Normal)
    {
    }

    public Relation(object from, object to, AdjacencyMode type)
    {
        this._source = from;
        this._target = to;
        this._kind = type;
    }

    public object Source
    {
        get
        {
            return this._source;
        }
    }

    public object Target
    {
        get
        {
            return this._target;
        }
    }

    public AdjacencyMode Kind
    {
        get
        {
            return this._kind;
        }
    }
}
