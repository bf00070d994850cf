// Stand-in for the older NHibernate HQL parser, which took "select from X ..." for "from X ...";
// NHibernate 5's parser rejects it. Named by query.factory_class in hibernate.cfg.xml, it reads
// a leading "select from" as "from" and hands every query on to NHibernate's own translator.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NHibernate;
using NHibernate.Engine;
using NHibernate.Hql;
using NHibernate.Hql.Ast.ANTLR;

namespace ClassicHql
{
    public class ClassicQueryTranslatorFactory : IQueryTranslatorFactory
    {
        private static readonly Regex SelectFrom = new Regex(@"^\s*select\s+from\s", RegexOptions.IgnoreCase);
        private readonly ASTQueryTranslatorFactory translatorFactory = new ASTQueryTranslatorFactory();

        public IQueryTranslator[] CreateQueryTranslators(IQueryExpression queryExpression, string collectionRole, bool shallow, IDictionary<string, IFilter> filters, ISessionFactoryImplementor factory)
        {
            if (queryExpression is StringQueryExpression && SelectFrom.IsMatch(queryExpression.Key))
                queryExpression = new StringQueryExpression(SelectFrom.Replace(queryExpression.Key, "from "));
            return translatorFactory.CreateQueryTranslators(queryExpression, collectionRole, shallow, filters, factory);
        }
    }
}
