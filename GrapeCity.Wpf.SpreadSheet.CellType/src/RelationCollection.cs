/*
 * Keeps a list of relations and answers which ids are linked to given ids, reading each relation's
 * Kind to decide the direction. GetLinkedTargets follows Normal relations from source to target,
 * Reverse ones back from target to source, and Combine ones both ways; GetLinkedSources does the
 * opposite. Results keep first-found order and hold no duplicates.
 */
using System.Collections;

internal class RelationCollection
{
    private IList _relations = new ArrayList();

    protected IList relations
    {
        get
        {
            return _relations;
        }
    }

    public void Add(IRelation relation)
    {
        relations.Add(relation);
    }

    public void Remove(IRelation relation)
    {
        relations.Remove(relation);
    }

    public object[] GetLinkedTargets(object[] ids)
    {
        // Null or empty ids give an empty array.
        if (ids == null || ids.Length == 0)
        {
            return new object[0];
        }

        // Example: with Normal A to B and Reverse C to B, GetLinkedTargets([B]) returns only C,
        // and GetLinkedSources([B]) returns only A.
        ArrayList result = new ArrayList();
        for (int i = 0; i < ids.Length; i++)
        {
            for (int j = 0; j < relations.Count; j++)
            {
                IRelation relation = relations[j] as IRelation;
                // Skips entries that are not IRelation, such as null.
                if (relation == null)
                {
                    continue;
                }

                if (relation.Kind == AdjacencyMode.Normal || relation.Kind == AdjacencyMode.Combine)
                {
                    // Ids are compared with the object == operator, which is reference equality,
                    // so a separately boxed equal value does not link; pass the same instances.
                    if (relation.Source == ids[i] && !result.Contains(relation.Target))
                    {
                        result.Add(relation.Target);
                    }
                }

                if (relation.Kind == AdjacencyMode.Reverse || relation.Kind == AdjacencyMode.Combine)
                {
                    if (relation.Target == ids[i] && !result.Contains(relation.Source))
                    {
                        result.Add(relation.Source);
                    }
                }
            }
        }

        return result.ToArray();
    }

    public object[] GetLinkedSources(object[] ids)
    {
        if (ids == null || ids.Length == 0)
        {
            return new object[0];
        }

        ArrayList result = new ArrayList();
        for (int i = 0; i < ids.Length; i++)
        {
            for (int j = 0; j < relations.Count; j++)
            {
                IRelation relation = relations[j] as IRelation;
                if (relation == null)
                {
                    continue;
                }

                if (relation.Kind == AdjacencyMode.Reverse || relation.Kind == AdjacencyMode.Combine)
                {
                    // Mirror of GetLinkedTargets with the Kind checks swapped.
                    if (relation.Source == ids[i] && !result.Contains(relation.Target))
                    {
                        result.Add(relation.Target);
                    }
                }

                if (relation.Kind == AdjacencyMode.Normal || relation.Kind == AdjacencyMode.Combine)
                {
                    if (relation.Target == ids[i] && !result.Contains(relation.Source))
                    {
                        result.Add(relation.Source);
                    }
                }
            }
        }

        return result.ToArray();
    }
}
