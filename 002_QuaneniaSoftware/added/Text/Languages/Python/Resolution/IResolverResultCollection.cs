// The results of a resolver request.
using System;
using System.Collections.Generic;

namespace QuaneniaSoftware.Text.Languages.Python.Resolution
{
    public interface IResolverResultCollection : IList<IResolverResult>
    {
    }
}
