namespace Codice.Client.BaseCommands
{
  using System.Linq;

  #region Header

  // $ANTLR 3.5.1 ..\..\..\..\01plastic\src\client\basecommands\find\queryparser\Query.g 2020-09-28 12:27:11

  // The variable 'variable' is assigned but its value is never used.
#pragma warning disable 219

  // Unreachable code detected.
#pragma warning disable 162

  using System;
  using System.Diagnostics;
  using Antlr.Runtime;
  using Codice.CM.Common;
  using Stack = System.Collections.Generic.Stack<object>;
  using IList = System.Collections.IList;
  using ArrayList = System.Collections.ArrayList;

#endregion Header


  /// <summary>
  /// 
  ///   G E N E R A T E D    A N T L R    P A R S E R   S O U R C E
  /// 
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCode("ANTLR", "3.5.1")]
  [System.CLSCompliant(false)]
  public class QueryParser : Parser
  {
    internal static readonly string[] tokenNames = new string[] {
        "<invalid>",
        "<EOR>",
        "<DOWN>",
        "<UP>",
        "AND",
        "ASC",
        "BETWEEN",
        "BY",
        "COLON",
        "DESC",
        "DIGIT",
        "FIND",
        "ID",
        "LIKE",
        "LIMIT",
        "LONG",
        "LPAREN",
        "NL",
        "NOT",
        "OFFSET",
        "ON",
        "OPERATOR",
        "OR",
        "ORDER",
        "REPOSITORIES",
        "REPOSITORY",
        "RPAREN",
        "STRING",
        "WHERE",
        "WS"
    };

    private static readonly bool[] decisionCanBacktrack = new bool[0];

    public const int EOF = -1;
    public const int AND=4;
    public const int ASC=5;
    public const int BETWEEN=6;
    public const int BY=7;
    public const int COLON=8;
    public const int DESC=9;
    public const int DIGIT=10;
    public const int FIND=11;
    public const int ID=12;
    public const int LIKE=13;
    public const int LIMIT=14;
    public const int LONG=15;
    public const int LPAREN=16;
    public const int NL=17;
    public const int NOT=18;
    public const int OFFSET=19;
    public const int ON=20;
    public const int OPERATOR=21;
    public const int OR=22;
    public const int ORDER=23;
    public const int REPOSITORIES=24;
    public const int REPOSITORY=25;
    public const int RPAREN=26;
    public const int STRING=27;
    public const int WHERE=28;
    public const int WS=29;

    public QueryParser(ITokenStream input)
      : this(input, new RecognizerSharedState())
    {
    }

    public string Errors = string.Empty;

    public QueryParser(ITokenStream input, RecognizerSharedState state)
      : base(input, state)
    {
    }

    public override string[] TokenNames { get { return QueryParser.tokenNames; } }

    public override string GrammarFileName { get { return "..\\..\\..\\..\\01plastic\\src\\client\\basecommands\\find\\queryparser\\Query.g"; } }


    string RQ(string s)
    {
      return s.Replace("\"",string.Empty).Replace("'",string.Empty);
    }

    public GenericCondition Combine(
      GenericCondition oc, System.Collections.Generic.List<GenericCondition> conds, System.Collections.Generic.List<string> ops)
    {
      if (conds == null || conds.Count == 0)
        return oc;

      Condition cond = new Condition();
      cond.Conditions.Add(oc);
      cond.Conditions.AddRange(conds);
      cond.Operators.AddRange(ops);
      return cond;
    }

    public override void EmitErrorMessage(string msg)
    {
      if (string.IsNullOrEmpty(msg))
        return;

      Errors += msg + Environment.NewLine;
    }


    #region Rules

    [Conditional("ANTLR_TRACE")]
    protected virtual void OnCreated() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule(string ruleName, int ruleIndex) { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule(string ruleName, int ruleIndex) { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_query() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_query() { }


    // $ANTLR start "query"
    // Query.g:31:1: query returns [Query query] : q= findquery (ord= orderby )? (lim= limit )? (off= offset )? (repsearch= onreptosearch )? EOF ;
    [GrammarRule("query")]
    public Query query()
    {
      Query query = null;

      QueryParser.OrderBy ord = default(QueryParser.OrderBy);

      uint lim = default(uint);

      uint off = default(uint);

      System.Collections.ArrayList repsearch = default(System.Collections.ArrayList);

      Query q = default(Query);


      EnterRule_query();
      EnterRule("query", 1);
      TraceIn("query", 1);

      try
      {
        DebugEnterRule(GrammarFileName, "query");
        DebugLocation(31, 1);
        try
        {
          // Query.g:32:2: (q= findquery (ord= orderby )? (lim= limit )? (off= offset )? (repsearch= onreptosearch )? EOF )
          DebugEnterAlt(1);
          // Query.g:32:4: q= findquery (ord= orderby )? (lim= limit )? (off= offset )? (repsearch= onreptosearch )? EOF
          {
            DebugLocation(32, 5);
            PushFollow(Follow._findquery_in_query65);
            q = findquery();
            PopFollow();



            query = q;
            DebugLocation(34, 3);
            int alt1 = 2;
            try { DebugEnterSubRule(1);
              try
              {
                DebugEnterDecision(1, decisionCanBacktrack[1]);
                int LA1_0 = input.LA(1);

                if ((LA1_0 == ORDER))
                {
                  alt1 = 1;
                }
              }
              finally
              {
                DebugExitDecision(1);
              }
              switch (alt1)
                {
                  case 1:
                    DebugEnterAlt(1);
                    // Query.g:34:5: ord= orderby
                    {
                      DebugLocation(34, 8);
                      PushFollow(Follow._orderby_in_query77);
                      ord = orderby();
                      PopFollow();


                    }
                    break;

                }
            }
            finally { DebugExitSubRule(1); }

            DebugLocation(34, 60);
            query.OrderByFieldName = ord == null ? string.Empty : ord.Field;
            DebugLocation(34, 101);
            query.OrderByType = ord == null ? OrderType.None : ord.Type;
            DebugLocation(35, 3);
            int alt2 = 2;
            try { DebugEnterSubRule(2);
              try
              {
                DebugEnterDecision(2, decisionCanBacktrack[2]);
                int LA2_0 = input.LA(1);

                if ((LA2_0 == LIMIT))
                {
                  alt2 = 1;
                }
              }
              finally
              {
                DebugExitDecision(2);
              }
              switch (alt2)
                {
                  case 1:
                    DebugEnterAlt(1);
                    // Query.g:35:5: lim= limit
                    {
                      DebugLocation(35, 8);
                      PushFollow(Follow._limit_in_query96);
                      lim = limit();
                      PopFollow();


                    }
                    break;

                }
            }
            finally { DebugExitSubRule(2); }

            DebugLocation(35, 47);
            query.Limit = lim;
            DebugLocation(36, 3);
            int alt3 = 2;
            try { DebugEnterSubRule(3);
              try
              {
                DebugEnterDecision(3, decisionCanBacktrack[3]);
                int LA3_0 = input.LA(1);

                if ((LA3_0 == OFFSET))
                {
                  alt3 = 1;
                }
              }
              finally
              {
                DebugExitDecision(3);
              }
              switch (alt3)
                {
                  case 1:
                    DebugEnterAlt(1);
                    // Query.g:36:5: off= offset
                    {
                      DebugLocation(36, 9);
                      PushFollow(Follow._offset_in_query115);
                      off = offset();
                      PopFollow();


                    }
                    break;

                }
            }
            finally { DebugExitSubRule(3); }

            DebugLocation(36, 49);
            query.Offset = off;
            DebugLocation(37, 3);
            int alt4 = 2;
            try { DebugEnterSubRule(4);
              try
              {
                DebugEnterDecision(4, decisionCanBacktrack[4]);
                int LA4_0 = input.LA(1);

                if ((LA4_0 == ON))
                {
                  alt4 = 1;
                }
              }
              finally
              {
                DebugExitDecision(4);
              }
              switch (alt4)
                {
                  case 1:
                    DebugEnterAlt(1);
                    // Query.g:37:5: repsearch= onreptosearch
                    {
                      DebugLocation(37, 13);
                      PushFollow(Follow._onreptosearch_in_query134);
                      repsearch = onreptosearch();
                      PopFollow();


                    }
                    break;

                }
            }
            finally { DebugExitSubRule(4); }

            DebugLocation(37, 64);
            Match(input, EOF, Follow._EOF_in_query138); 
            DebugLocation(38, 3);
            query.Repositories = repsearch == null ? 
            new ArrayList() : repsearch;

          }

        }
        catch (RecognitionException e)
        {
          ReportError(e);
          Recover(input, e);
        }
        finally
        {
          TraceOut("query", 1);
          LeaveRule("query", 1);
          LeaveRule_query();
        }
        DebugLocation(40, 2);
        return query;

      }
      finally
      {
        DebugLocation(40, 2);
        DebugExitRule(GrammarFileName, "query");
      }

    }
    // $ANTLR end "query"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_onreptosearch() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_onreptosearch() { }


    // $ANTLR start "onreptosearch"
    // Query.g:43:1: onreptosearch returns [System.Collections.ArrayList reps] : 'ON' rts= reptosearch ;
    [GrammarRule("onreptosearch")]
    private System.Collections.ArrayList onreptosearch()
    {
      EnterRule_onreptosearch();
      EnterRule("onreptosearch", 3);
      TraceIn("onreptosearch", 3);
      System.Collections.ArrayList reps = null;

      System.Collections.ArrayList rts = default(System.Collections.ArrayList);

      try { DebugEnterRule(GrammarFileName, "onreptosearch");
      DebugLocation(43, 4);
      try
      {
      	// Query.g:44:2: ( 'ON' rts= reptosearch )
      	DebugEnterAlt(1);
      	// Query.g:44:4: 'ON' rts= reptosearch
      	{
      		DebugLocation(44, 4);
      		Match(input,ON,Follow._ON_in_onreptosearch168); 
      		DebugLocation(44, 20);
      		PushFollow(Follow._reptosearch_in_onreptosearch172);
      		rts = reptosearch();
      		PopFollow();


      		reps = rts;

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("onreptosearch", 3);
        LeaveRule("onreptosearch", 3);
        LeaveRule_onreptosearch();
      }
      DebugLocation(46, 1);
      return reps;

    } finally { DebugExitRule(GrammarFileName, "onreptosearch"); }
    }

    // $ANTLR end "onreptosearch"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_reptosearch() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_reptosearch() { }

    // $ANTLR start "reptosearch"
    // Query.g:49:1: reptosearch returns [System.Collections.ArrayList reps] : ( 'REPOSITORY' repName= STRING | 'REPOSITORIES' firstName= STRING ( ( ':' repName= STRING )+ | ) ) ;
    [GrammarRule("reptosearch")]
    private System.Collections.ArrayList reptosearch()
    {
      EnterRule_reptosearch();
      EnterRule("reptosearch", 4);
      TraceIn("reptosearch", 4);
      System.Collections.ArrayList reps = new System.Collections.ArrayList();

      IToken repName=null;
      IToken firstName=null;

      System.Collections.Generic.List<string> names = 
            new System.Collections.Generic.List<string>();

      try { DebugEnterRule(GrammarFileName, "reptosearch");
      DebugLocation(49, 4);
      try
      {
      	// Query.g:50:2: ( ( 'REPOSITORY' repName= STRING | 'REPOSITORIES' firstName= STRING ( ( ':' repName= STRING )+ | ) ) )
      	DebugEnterAlt(1);
      	// Query.g:50:4: ( 'REPOSITORY' repName= STRING | 'REPOSITORIES' firstName= STRING ( ( ':' repName= STRING )+ | ) )
      	{
      		DebugLocation(50, 4);
      		// Query.g:50:4: ( 'REPOSITORY' repName= STRING | 'REPOSITORIES' firstName= STRING ( ( ':' repName= STRING )+ | ) )
      		int alt7 = 2;
      		try { DebugEnterSubRule(7);
      			try
      			{
      				DebugEnterDecision(7, decisionCanBacktrack[7]);
      				int LA7_0 = input.LA(1);

      				if ((LA7_0 == REPOSITORY))
      				{
      					alt7 = 1;
      				}
      				else if ((LA7_0 == REPOSITORIES))
      				{
      					alt7 = 2;
      				}
      				else 
      				{
      					NoViableAltException nvae = new NoViableAltException("", 7, 0, input);

      					DebugRecognitionException(nvae);
      					throw nvae;
      				}
      			}
      			finally
      			{
      				DebugExitDecision(7);
      			}
      			switch (alt7)
      			{
      				case 1:
      					DebugEnterAlt(1);
      					// Query.g:50:5: 'REPOSITORY' repName= STRING
      					{
      						DebugLocation(50, 8);
      						Match(input,REPOSITORY,Follow._REPOSITORY_in_reptosearch205); 
      						DebugLocation(50, 20);
      						repName=(IToken)Match(input,STRING,Follow._STRING_in_reptosearch209); 
      						DebugLocation(50, 26);
      						reps.Add(RQ((repName != null) ? repName.Text : null));

      					}
      					break;
      				case 2:
      					DebugEnterAlt(2);
      					// Query.g:51:5: 'REPOSITORIES' firstName= STRING ( ( ':' repName= STRING )+ | )
      					{
      						DebugLocation(51, 8);
      						Match(input,REPOSITORIES,Follow._REPOSITORIES_in_reptosearch227); 
      						DebugLocation(51, 22);
      						firstName=(IToken)Match(input,STRING,Follow._STRING_in_reptosearch231); 
      						DebugLocation(51, 29);
      						// Query.g:51:29: ( ( ':' repName= STRING )+ | )
      						int alt6 = 2;
      						try { DebugEnterSubRule(6);
      							try
      							{
      								DebugEnterDecision(6, decisionCanBacktrack[6]);
      								int LA6_0 = input.LA(1);

      								if ((LA6_0 == COLON))
      								{
      									alt6 = 1;
      								}
      								else if ((LA6_0 == EOF))
      								{
      									alt6 = 2;
      								}
      								else 
      								{
      									NoViableAltException nvae = new NoViableAltException("", 6, 0, input);

      									DebugRecognitionException(nvae);
      									throw nvae;
      								}
      							}
      							finally
      							{
      								DebugExitDecision(6);
      							}
      							switch (alt6)
      							{
      								case 1:
      									DebugEnterAlt(1);
      									// Query.g:51:30: ( ':' repName= STRING )+
      									{
      										int cnt5 = 0;
      										try { DebugEnterSubRule(5);
      										bool more5 = true;
      										while (more5)
      										{
      											int alt5 = 2;
      											try
      											{
      												DebugEnterDecision(5, decisionCanBacktrack[5]);
      												int LA5_0 = input.LA(1);

      												if ((LA5_0 == COLON))
      												{
      													alt5 = 1;
      												}
      											}
      											finally
      											{
      												DebugExitDecision(5);
      											}
      											switch ( alt5 )
      											{
      											case 1:
      												DebugEnterAlt(1);
      												// Query.g:51:31: ':' repName= STRING
      												{
      													DebugLocation(51, 35);
      													Match(input,COLON,Follow._COLON_in_reptosearch240); 
      													DebugLocation(51, 45);
      													repName=(IToken)Match(input,STRING,Follow._STRING_in_reptosearch244); 
      													DebugLocation(51, 51);
      													names.Add(RQ((repName != null) ? repName.Text : null));

      												}
      												cnt5++;
      												break;

      											default:
      												if (cnt5 < 1)
      												{
      													EarlyExitException eee5 = new EarlyExitException(5, input);

      													DebugRecognitionException(eee5);
      													throw eee5;
      												}
      												more5 = false;
      												break;
      											}
      										}

      										}
      										finally { DebugExitSubRule(5); }
      									}
      									break;
      								case 2:
      									DebugEnterAlt(2);
      									break;

      							}
      						}
      						finally { DebugExitSubRule(6); }


      						reps.Add(RQ((firstName != null) ? firstName.Text : null));
      						reps.AddRange(names);

      					}
      					break;

      			}
      		}
      		finally { DebugExitSubRule(7); }


      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("reptosearch", 4);
        LeaveRule("reptosearch", 4);
        LeaveRule_reptosearch();
      }
      DebugLocation(57, 2);
      return reps;

    } finally { DebugExitRule(GrammarFileName, "reptosearch"); }
    }

    // $ANTLR end "reptosearch"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_orderby() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_orderby() { }


    // $ANTLR start "orderby"
    // Query.g:59:1: orderby returns [QueryParser.OrderBy order] : 'ORDER' 'BY' field= orderbyfield tp= orderbytype ;
    [GrammarRule("orderby")]
    private QueryParser.OrderBy orderby()
    {
      EnterRule_orderby();
      EnterRule("orderby", 5);
      TraceIn("orderby", 5);
      QueryParser.OrderBy order = new QueryParser.OrderBy();

      string field = null;

      Codice.CM.Common.OrderType tp = Codice.CM.Common.OrderType.None;

      try { DebugEnterRule(GrammarFileName, "orderby");
      DebugLocation(59, 1);
      try
      {
      	// Query.g:60:2: ( 'ORDER' 'BY' field= orderbyfield tp= orderbytype )
      	DebugEnterAlt(1);
      	// Query.g:60:4: 'ORDER' 'BY' field= orderbyfield tp= orderbytype
      	{
      		DebugLocation(60, 4);
      		Match(input,ORDER,Follow._ORDER_in_orderby292); 
      		DebugLocation(60, 12);
      		Match(input,BY,Follow._BY_in_orderby294); 
      		DebugLocation(60, 17);
      		PushFollow(Follow._orderbyfield_in_orderby298);
      		field = orderbyfield();
      		PopFollow();

      		DebugLocation(61, 6);
      		PushFollow(Follow._orderbytype_in_orderby302);
      		tp = orderbytype();
      		PopFollow();


      		order.Field = field;
      		order.Type = tp;

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("orderby", 5);
        LeaveRule("orderby", 5);
        LeaveRule_orderby();
      }
      DebugLocation(64, 2);
      return order;

    } finally { DebugExitRule(GrammarFileName, "orderby"); }
    }

    // $ANTLR end "orderby"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_orderbytype() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_orderbytype() { }


    // $ANTLR start "orderbytype"
    // Query.g:71:1: orderbytype returns [Codice.CM.Common.OrderType type] : ( 'ASC' | 'DESC' );
    [GrammarRule("orderbytype")]
    private Codice.CM.Common.OrderType orderbytype()
    {
      EnterRule_orderbytype();
      EnterRule("orderbytype", 6);
      TraceIn("orderbytype", 6);
      Codice.CM.Common.OrderType type = Codice.CM.Common.OrderType.None;

      try { DebugEnterRule(GrammarFileName, "orderbytype");
      DebugLocation(71, 2);
      try
      {
      	// Query.g:72:2: ( 'ASC' | 'DESC' )
      	int alt8 = 2;
      	try { DebugEnterDecision(8, decisionCanBacktrack[8]);
      	int LA8_0 = input.LA(1);

      	if ((LA8_0 == ASC))
      	{
      	    alt8 = 1;
      	}
      	else if ((LA8_0 == DESC))
      	{
      	    alt8 = 2;
      	}
      	else
      	{
      	    NoViableAltException nvae = new NoViableAltException("", 8, 0, input);

      	    DebugRecognitionException(nvae);
      	    throw nvae;
      	}
      	} finally { DebugExitDecision(8); }

      	switch (alt8)
      	{
      	    case 1:
      	        DebugEnterAlt(1);
      	        // Query.g:73:3: 'ASC'
      	        {
      	        	DebugLocation(73, 3);
      	        	Match(input,ASC,Follow._ASC_in_orderbytype329); 
      	        	DebugLocation(73, 9);
      	        	type = Codice.CM.Common.OrderType.Asc;

      	        }
      	        break;
      	    case 2:
      	        DebugEnterAlt(2);
      	        // Query.g:74:5: 'DESC'
      	        {
      	        	DebugLocation(74, 5);
      	        	Match(input,DESC,Follow._DESC_in_orderbytype339); 
      	        	DebugLocation(74, 12);
      	        	type = Codice.CM.Common.OrderType.Desc;

      	        }
      	        break;

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("orderbytype", 6);
        LeaveRule("orderbytype", 6);
        LeaveRule_orderbytype();
      }
      DebugLocation(76, 1);
      return type;

    } finally { DebugExitRule(GrammarFileName, "orderbytype"); }
    }

    // $ANTLR end "orderbytype"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_orderbyfield() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_orderbyfield() { }


    // $ANTLR start "orderbyfield"
    // Query.g:79:1: orderbyfield returns [string field] : id= ID ;
    [GrammarRule("orderbyfield")]
    private string orderbyfield()
    {
      EnterRule_orderbyfield();
      EnterRule("orderbyfield", 7);
      TraceIn("orderbyfield", 7);
      string field = null;

      IToken id=null;

      try { DebugEnterRule(GrammarFileName, "orderbyfield");
      DebugLocation(79, 2);
      try
      {
      	// Query.g:80:2: (id= ID )
      	DebugEnterAlt(1);
      	// Query.g:80:4: id= ID
      	{
      		DebugLocation(80, 6);
      		id=(IToken)Match(input,ID,Follow._ID_in_orderbyfield364); 

      		field = (id != null) ? id.Text : null;

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("orderbyfield", 7);
        LeaveRule("orderbyfield", 7);
        LeaveRule_orderbyfield();
      }
      DebugLocation(82, 1);
      return field;

    } finally { DebugExitRule(GrammarFileName, "orderbyfield"); }
    }

    // $ANTLR end "orderbyfield"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_limit() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_limit() { }


    // $ANTLR start "limit"
    // Query.g:87:1: limit returns [uint value] : 'LIMIT' val= LONG ;
    [GrammarRule("limit")]
    private uint limit()
    {
      EnterRule_limit();
      EnterRule("limit", 8);
      TraceIn("limit", 8);
      uint value = 0;

      IToken val=null;

      try { DebugEnterRule(GrammarFileName, "limit");
      DebugLocation(87, 1);
      try
      {
      	// Query.g:88:2: ( 'LIMIT' val= LONG )
      	DebugEnterAlt(1);
      	// Query.g:88:4: 'LIMIT' val= LONG
      	{
      		DebugLocation(88, 4);
      		Match(input,LIMIT,Follow._LIMIT_in_limit387); 
      		DebugLocation(88, 12);
      		val=(IToken)Match(input,LONG,Follow._LONG_in_limit391); 

      		value = uint.Parse((val != null) ? val.Text : null);

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("limit", 8);
        LeaveRule("limit", 8);
        LeaveRule_limit();
      }
      DebugLocation(90, 1);
      return value;

    } finally { DebugExitRule(GrammarFileName, "limit"); }
    }

    // $ANTLR end "limit"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_offset() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_offset() { }


    // $ANTLR start "offset"
    // Query.g:94:1: offset returns [uint value] : 'OFFSET' val= LONG ;
    [GrammarRule("offset")]
    private uint offset()
    {
      EnterRule_offset();
      EnterRule("offset", 9);
      TraceIn("offset", 9);
      uint value = 0;

      IToken val=null;

      try { DebugEnterRule(GrammarFileName, "offset");
      DebugLocation(94, 1);
      try
      {
      	// Query.g:95:2: ( 'OFFSET' val= LONG )
      	DebugEnterAlt(1);
      	// Query.g:95:5: 'OFFSET' val= LONG
      	{
      		DebugLocation(95, 5);
      		Match(input,OFFSET,Follow._OFFSET_in_offset414); 
      		DebugLocation(95, 13);
      		val=(IToken)Match(input,LONG,Follow._LONG_in_offset418); 

      		value = uint.Parse((val != null) ? val.Text : null);

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("offset", 9);
        LeaveRule("offset", 9);
        LeaveRule_offset();
      }
      DebugLocation(97, 1);
      return value;

    } finally { DebugExitRule(GrammarFileName, "offset"); }
    }

    // $ANTLR end "offset"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_findquery() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_findquery() { }


    // $ANTLR start "findquery"
    // Query.g:100:1: findquery returns [Query query] : 'FIND' name= ID (wh= 'WHERE' cond= conditions )? ;
    [GrammarRule("findquery")]
    private Query findquery()
    {
      EnterRule_findquery();
      EnterRule("findquery", 10);
      TraceIn("findquery", 10);
      Query query = new Query();

      IToken name=null;
      IToken wh=null;
      GenericCondition cond = default(GenericCondition);

      try { DebugEnterRule(GrammarFileName, "findquery");
      DebugLocation(100, 1);
      try
      {
      	// Query.g:101:2: ( 'FIND' name= ID (wh= 'WHERE' cond= conditions )? )
      	DebugEnterAlt(1);
      	// Query.g:101:5: 'FIND' name= ID (wh= 'WHERE' cond= conditions )?
      	{
      		DebugLocation(101, 5);
      		Match(input,FIND,Follow._FIND_in_findquery442); 
      		DebugLocation(101, 16);
      		name=(IToken)Match(input,ID,Follow._ID_in_findquery446); 
      		DebugLocation(101, 20);
      		query.ObjectName = (name != null) ? name.Text : null;
      		DebugLocation(102, 2);
      		// Query.g:102:4: (wh= 'WHERE' cond= conditions )?
      		int alt9 = 2;
      		try { DebugEnterSubRule(9);
      			try
      			{
      				DebugEnterDecision(9, decisionCanBacktrack[9]);
      				int LA9_0 = input.LA(1);

      				if ((LA9_0 == WHERE))
      				{
      					alt9 = 1;
      				}
      			}
      			finally
      			{
      				DebugExitDecision(9);
      			}
      			switch (alt9)
      			{
      				case 1:
      					DebugEnterAlt(1);
      					// Query.g:102:5: wh= 'WHERE' cond= conditions
      					{
      						DebugLocation(102, 8);
      						wh=(IToken)Match(input,WHERE,Follow._WHERE_in_findquery451); 
      						DebugLocation(102, 21);
      						PushFollow(Follow._conditions_in_findquery455);
      						cond = conditions();
      						PopFollow();

      						DebugLocation(102, 32);
      						query.Conditions = cond;

      					}
      					break;

      			}
      		}
      		finally { DebugExitSubRule(9); }


      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("findquery", 10);
        LeaveRule("findquery", 10);
        LeaveRule_findquery();
      }
      DebugLocation(105, 2);
      return query;

    } finally { DebugExitRule(GrammarFileName, "findquery"); }
    }

    // $ANTLR end "findquery"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_conditions() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_conditions() { }


    // $ANTLR start "conditions"
    // Query.g:108:1: conditions returns [GenericCondition cond] : c1= condition ( (slo= 'AND' | slo= 'OR' ) ci= condition )* ;
    [GrammarRule("conditions")]
    private GenericCondition conditions()
    {
      EnterRule_conditions();
      EnterRule("conditions", 11);
      TraceIn("conditions", 11);
      GenericCondition cond = null;

      IToken slo=null;
      GenericCondition c1 = default(GenericCondition);

      GenericCondition ci = default(GenericCondition);


      System.Collections.Generic.List<GenericCondition> conds = 
            new System.Collections.Generic.List<GenericCondition>();
      System.Collections.Generic.List<string> ops = 
            new System.Collections.Generic.List<string>();

      try { DebugEnterRule(GrammarFileName, "conditions");
      DebugLocation(108, 2);
      try
      {
      	// Query.g:111:2: (c1= condition ( (slo= 'AND' | slo= 'OR' ) ci= condition )* )
      	DebugEnterAlt(1);
      	// Query.g:111:4: c1= condition ( (slo= 'AND' | slo= 'OR' ) ci= condition )*
      	{
      		DebugLocation(111, 6);
      		PushFollow(Follow._condition_in_conditions491);
      		c1 = condition();
      		PopFollow();

      		DebugLocation(112, 2);
      		// Query.g:112:5: ( (slo= 'AND' | slo= 'OR' ) ci= condition )*
      		try { DebugEnterSubRule(11);
      		bool more11 = true;
      		while (more11)
      		{
      			int alt11 = 2;
      			try
      			{
      				DebugEnterDecision(11, decisionCanBacktrack[11]);
      				int LA11_0 = input.LA(1);

      				if ((LA11_0 == AND || LA11_0 == OR))
      				{
      					alt11 = 1;
      				}


      			}
      			finally
      			{
      				DebugExitDecision(11);
      			}
      			switch ( alt11 )
      			{
      			case 1:
      				DebugEnterAlt(1);
      				// Query.g:112:6: (slo= 'AND' | slo= 'OR' ) ci= condition
      				{
      					DebugLocation(112, 6);
      					// Query.g:112:6: (slo= 'AND' | slo= 'OR' )
      					int alt10 = 2;
      					try { DebugEnterSubRule(10);
      					try
      					{
      						DebugEnterDecision(10, decisionCanBacktrack[10]);
      						int LA10_0 = input.LA(1);

      						if ((LA10_0 == AND))
      						{
      							alt10 = 1;
      						}
      						else if ((LA10_0 == OR))
      						{
      							alt10 = 2;
      						}
      						else 
      						{
      							NoViableAltException nvae = new NoViableAltException("", 10, 0, input);

      							DebugRecognitionException(nvae);
      							throw nvae;
      						}
      					}
      					finally
      					{
      						DebugExitDecision(10);
      					}
      					switch (alt10)
      					{
      						case 1:
      							DebugEnterAlt(1);
      							// Query.g:112:7: slo= 'AND'
      							{
      								DebugLocation(112, 10);
      								slo=(IToken)Match(input,AND,Follow._AND_in_conditions503); 
      								DebugLocation(112, 17);
      								ops.Add("AND");

      							}
      							break;
      						case 2:
      							DebugEnterAlt(2);
      							// Query.g:113:7: slo= 'OR'
      							{
      								DebugLocation(113, 10);
      								slo=(IToken)Match(input,OR,Follow._OR_in_conditions509); 
      								DebugLocation(113, 16);
      								ops.Add("OR");

      							}
      							break;

      					}
      					} finally { DebugExitSubRule(10); }

      					DebugLocation(114, 3);
      					PushFollow(Follow._condition_in_conditions516);
      					ci = condition();
      					PopFollow();

      					DebugLocation(115, 2);
      					conds.Add(ci);

      				}
      				break;

      			default:
      				more11 = false;
      				break;
      			}
      		}

      		} finally { DebugExitSubRule(11); }

      		DebugLocation(115, 34);
      		cond = Combine(c1, conds, ops);

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("conditions", 11);
        LeaveRule("conditions", 11);
        LeaveRule_conditions();
      }
      DebugLocation(117, 2);
      return cond;

    } finally { DebugExitRule(GrammarFileName, "conditions"); }
    }

    // $ANTLR end "conditions"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_condition() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_condition() { }


    // $ANTLR start "condition"
    // Query.g:119:1: condition returns [GenericCondition c] : (n= 'NOT' )? c0= condition_pos ;
    [GrammarRule("condition")]
    private GenericCondition condition()
    {
      EnterRule_condition();
      EnterRule("condition", 12);
      TraceIn("condition", 12);
      GenericCondition c = null;

      IToken n=null;
      GenericCondition c0 = default(GenericCondition);

      try { DebugEnterRule(GrammarFileName, "condition");
      DebugLocation(119, 2);
      try
      {
      	// Query.g:120:2: ( (n= 'NOT' )? c0= condition_pos )
      	DebugEnterAlt(1);
      	// Query.g:120:5: (n= 'NOT' )? c0= condition_pos
      	{
      		DebugLocation(120, 5);
      		// Query.g:120:5: (n= 'NOT' )?
      		int alt12 = 2;
      		try { DebugEnterSubRule(12);
      			try
      			{
      				DebugEnterDecision(12, decisionCanBacktrack[12]);
      				int LA12_0 = input.LA(1);

      				if ((LA12_0 == NOT))
      				{
      					alt12 = 1;
      				}
      			}
      			finally
      			{
      				DebugExitDecision(12);
      			}
      			switch (alt12)
      			{
      				case 1:
      					DebugEnterAlt(1);
      					// Query.g:120:6: n= 'NOT'
      					{
      						DebugLocation(120, 7);
      						n=(IToken)Match(input,NOT,Follow._NOT_in_condition551); 

      					}
      					break;

      			}
      		}
      		finally { DebugExitSubRule(12); }

      		DebugLocation(121, 5);
      		PushFollow(Follow._condition_pos_in_condition557);
      		c0 = condition_pos();
      		PopFollow();


      		c = c0;
      		if (n!=null && c != null) c.IsNegated = true;

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("condition", 12);
        LeaveRule("condition", 12);
        LeaveRule_condition();
      }
      DebugLocation(125, 2);
      return c;

    } finally { DebugExitRule(GrammarFileName, "condition"); }
    }

    // $ANTLR end "condition"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_condition_pos() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_condition_pos() { }


    // $ANTLR start "condition_pos"
    // Query.g:127:1: condition_pos returns [GenericCondition c] : ( LPAREN c1= conditions RPAREN | pred= predicate );
    [GrammarRule("condition_pos")]
    private GenericCondition condition_pos()
    {
      EnterRule_condition_pos();
      EnterRule("condition_pos", 13);
      TraceIn("condition_pos", 13);
      GenericCondition c = null;

      GenericCondition c1 = default(GenericCondition);

      Codice.CM.Common.Predicate pred = default(Codice.CM.Common.Predicate);


      try { DebugEnterRule(GrammarFileName, "condition_pos");
      DebugLocation(127, 2);
      try
      {
      	// Query.g:128:2: ( LPAREN c1= conditions RPAREN | pred= predicate )
      	int alt13 = 2;
      	try { DebugEnterDecision(13, decisionCanBacktrack[13]);
      	int LA13_0 = input.LA(1);

      	if ((LA13_0 == LPAREN))
      	{
      	    alt13 = 1;
      	}
      	else if ((LA13_0 == ID))
      	{
      	    alt13 = 2;
      	}
      	else
      	{
      	    NoViableAltException nvae = new NoViableAltException("", 13, 0, input);

      	    DebugRecognitionException(nvae);
      	    throw nvae;
      	}
      	} finally { DebugExitDecision(13); }

      	switch (alt13)
      	{
      	    case 1:
      	        DebugEnterAlt(1);
      	        // Query.g:128:5: LPAREN c1= conditions RPAREN
      	        {
      	        	DebugLocation(128, 5);
      	        	Match(input,LPAREN,Follow._LPAREN_in_condition_pos586); 
      	        	DebugLocation(128, 12);
      	        	PushFollow(Follow._conditions_in_condition_pos590);
      	        	c1 = conditions();
      	        	PopFollow();

      	        	DebugLocation(128, 24);
      	        	Match(input,RPAREN,Follow._RPAREN_in_condition_pos592); 

      	        	  c = c1;
      	        	  if (c != null) c.IsParented = true;

      	        }
      	        break;
      	    case 2:
      	        DebugEnterAlt(2);
      	        // Query.g:132:5: pred= predicate
      	        {
      	        	DebugLocation(132, 10);
      	        	PushFollow(Follow._predicate_in_condition_pos608);
      	        	pred = predicate();
      	        	PopFollow();


      	        	c = pred;

      	        }
      	        break;

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("condition_pos", 13);
        LeaveRule("condition_pos", 13);
        LeaveRule_condition_pos();
      }
      DebugLocation(135, 2);
      return c;

    } finally { DebugExitRule(GrammarFileName, "condition_pos"); }
    }

    // $ANTLR end "condition_pos"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_predicate() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_predicate() { }


    // $ANTLR start "predicate"
    // Query.g:138:1: predicate returns [Codice.CM.Common.Predicate pred] : fld= ID pexp= predicate_exp ;
    [GrammarRule("predicate")]
    private Codice.CM.Common.Predicate predicate()
    {
      EnterRule_predicate();
      EnterRule("predicate", 14);
      TraceIn("predicate", 14);
      Codice.CM.Common.Predicate pred = null;

      IToken fld=null;
      Codice.CM.Common.Predicate pexp = default(Codice.CM.Common.Predicate);


      try { DebugEnterRule(GrammarFileName, "predicate");
      DebugLocation(138, 2);
      try
      {
      	// Query.g:139:2: (fld= ID pexp= predicate_exp )
      	DebugEnterAlt(1);
      	// Query.g:139:5: fld= ID pexp= predicate_exp
      	{
      		DebugLocation(139, 8);
      		fld=(IToken)Match(input,ID,Follow._ID_in_predicate633); 
      		DebugLocation(140, 2);
      		PushFollow(Follow._predicate_exp_in_predicate637);
      		pexp = predicate_exp();
      		PopFollow();


      		pred = pexp;
      		if (pred != null) pred.FieldName = (fld != null) ? fld.Text : null;

      	}

      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("predicate", 14);
        LeaveRule("predicate", 14);
        LeaveRule_predicate();
      }
      DebugLocation(143, 2);
      return pred;

    } finally { DebugExitRule(GrammarFileName, "predicate"); }
    }

    // $ANTLR end "predicate"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_predicate_exp() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_predicate_exp() { }


    // $ANTLR start "predicate_exp"
    // Query.g:149:1: predicate_exp returns [Codice.CM.Common.Predicate exp] : ( OPERATOR val1= value | 'LIKE' val1= value | 'BETWEEN' val1= value 'AND' val2= value );
    [GrammarRule("predicate_exp")]
    private Codice.CM.Common.Predicate predicate_exp()
    {
      EnterRule_predicate_exp();
      EnterRule("predicate_exp", 15);
      TraceIn("predicate_exp", 15);
      Codice.CM.Common.Predicate exp = null;

      IToken op=null;
      object val1 = default(object);

      object val2 = default(object);


      try { DebugEnterRule(GrammarFileName, "predicate_exp");
      DebugLocation(149, 1);
      try
      {
      	// Query.g:150:2: ( OPERATOR val1= value | 'LIKE' val1= value | 'BETWEEN' val1= value 'AND' val2= value )
      	int alt14 = 3;
      	try { DebugEnterDecision(14, decisionCanBacktrack[14]);
      	switch (input.LA(1))
      	{
      	case OPERATOR:
      		{
      	    alt14 = 1;
      	    }
      	    break;
      	case LIKE:
      		{
      	    alt14 = 2;
      	    }
      	    break;
      	case BETWEEN:
      		{
      	    alt14 = 3;
      	    }
      	    break;
      		default:
      		    NoViableAltException nvae = new NoViableAltException("", 14, 0, input);

      		    DebugRecognitionException(nvae);
      		    throw nvae;
      	}

      	} finally { DebugExitDecision(14); }

      	switch (alt14)
      	{
      	    case 1:
      	        DebugEnterAlt(1);
      	        // Query.g:151:5: OPERATOR val1= value
      	        {
      	        	DebugLocation(151, 5);
      	        	op=(IToken)Match(input,OPERATOR,Follow._OPERATOR_in_predicate_exp668); 
      	        	DebugLocation(151, 15);
      	        	PushFollow(Follow._value_in_predicate_exp672);
      	        	val1 = value();
      	        	PopFollow();


      	        	  exp = new Codice.CM.Common.Predicate((op != null) ? op.Text : null, val1);

      	        }
      	        break;
      	    case 2:
      	        DebugEnterAlt(2);
      	        // Query.g:155:5: 'LIKE' val1= value
      	        {
      	        	DebugLocation(155, 5);
      	        	Match(input,LIKE,Follow._LIKE_in_predicate_exp682); 
      	        	DebugLocation(155, 13);
      	        	PushFollow(Follow._value_in_predicate_exp686);
      	        	val1 = value();
      	        	PopFollow();


      	        	  exp = new Codice.CM.Common.Predicate("like", val1);

      	        }
      	        break;
      	    case 3:
      	        DebugEnterAlt(3);
      	        // Query.g:157:5: 'BETWEEN' val1= value 'AND' val2= value
      	        {
      	        	DebugLocation(157, 5);
      	        	Match(input,BETWEEN,Follow._BETWEEN_in_predicate_exp696); 
      	        	DebugLocation(157, 17);
      	        	PushFollow(Follow._value_in_predicate_exp700);
      	        	val1 = value();
      	        	PopFollow();

      	        	DebugLocation(157, 29);
      	        	Match(input,AND,Follow._AND_in_predicate_exp702); 
      	        	DebugLocation(157, 37);
      	        	PushFollow(Follow._value_in_predicate_exp706);
      	        	val2 = value();
      	        	PopFollow();


      	        	  exp = new Codice.CM.Common.Predicate(string.Empty, val1, val2);

      	        }
      	        break;

      	}
      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("predicate_exp", 15);
        LeaveRule("predicate_exp", 15);
        LeaveRule_predicate_exp();
      }
      DebugLocation(160, 1);
      return exp;

    } finally { DebugExitRule(GrammarFileName, "predicate_exp"); }
    }

    // $ANTLR end "predicate_exp"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_value() { }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_value() { }


    // $ANTLR start "value"
    // Query.g:162:1: value returns [object value] : (str= STRING | lng= LONG );
    [GrammarRule("value")]
    private object value()
    {
      EnterRule_value();
      EnterRule("value", 16);
      TraceIn("value", 16);
      object value = null;

      IToken str=null;
      IToken lng=null;

      try { DebugEnterRule(GrammarFileName, "value");
      DebugLocation(162, 1);
      try
      {
      	// Query.g:163:2: (str= STRING | lng= LONG )
      	int alt15 = 2;
      	try { DebugEnterDecision(15, decisionCanBacktrack[15]);
      	int LA15_0 = input.LA(1);

      	if ((LA15_0 == STRING))
      	{
      	    alt15 = 1;
      	}
      	else if ((LA15_0 == LONG))
      	{
      	    alt15 = 2;
      	}
      	else
      	{
      	    NoViableAltException nvae = new NoViableAltException("", 15, 0, input);

      	    DebugRecognitionException(nvae);
      	    throw nvae;
      	}
      	} finally { DebugExitDecision(15); }

      	switch (alt15)
      	{
      	    case 1:
      	        DebugEnterAlt(1);
      	        // Query.g:164:5: str= STRING
      	        {
      	        	DebugLocation(164, 5);
      	        	str=(IToken)Match(input,STRING,Follow._STRING_in_value733); 

      	        	  value = RQ((str != null) ? str.Text : null);

      	        }
      	        break;
      	    case 2:
      	        DebugEnterAlt(2);
      	        // Query.g:168:5: lng= LONG
      	        {
      	        	DebugLocation(168, 5);
      	        	lng=(IToken)Match(input,LONG,Follow._LONG_in_value745); 

      	        	  value = long.Parse((lng != null) ? lng.Text : null);

      	        }
      	        break;

      	}
      }
      catch (RecognitionException re)
      {
      	ReportError(re);
      	Recover(input,re);
      }
      finally
      {
        TraceOut("value", 16);
        LeaveRule("value", 16);
        LeaveRule_value();
      }
      DebugLocation(171, 1);
      return value;

    } finally { DebugExitRule(GrammarFileName, "value"); }
    }

    // $ANTLR end "value"

    #endregion Rules


    public class OrderBy
    {
      public string Field;
      public OrderType Type;
    }


    #region Follow sets
    private static class Follow
    {
      public static readonly BitSet _findquery_in_query65 = new BitSet(new ulong[]{0UL});
      public static readonly BitSet _orderby_in_query77 = new BitSet(new ulong[]{0UL});
      public static readonly BitSet _limit_in_query96 = new BitSet(new ulong[]{0UL});
      public static readonly BitSet _offset_in_query115 = new BitSet(new ulong[]{0UL});
      public static readonly BitSet _onreptosearch_in_query134 = new BitSet(new ulong[]{0UL});
      public static readonly BitSet _EOF_in_query138 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _ON_in_onreptosearch168 = new BitSet(new ulong[]{50331648UL});
      public static readonly BitSet _reptosearch_in_onreptosearch172 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _REPOSITORY_in_reptosearch205 = new BitSet(new ulong[]{134217728UL});
      public static readonly BitSet _STRING_in_reptosearch209 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _REPOSITORIES_in_reptosearch227 = new BitSet(new ulong[]{134217728UL});
      public static readonly BitSet _STRING_in_reptosearch231 = new BitSet(new ulong[]{258UL});
      public static readonly BitSet _COLON_in_reptosearch240 = new BitSet(new ulong[]{134217728UL});
      public static readonly BitSet _STRING_in_reptosearch244 = new BitSet(new ulong[]{258UL});
      public static readonly BitSet _ORDER_in_orderby292 = new BitSet(new ulong[]{128UL});
      public static readonly BitSet _BY_in_orderby294 = new BitSet(new ulong[]{4096UL});
      public static readonly BitSet _orderbyfield_in_orderby298 = new BitSet(new ulong[]{544UL});
      public static readonly BitSet _orderbytype_in_orderby302 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _ASC_in_orderbytype329 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _DESC_in_orderbytype339 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _ID_in_orderbyfield364 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _LIMIT_in_limit387 = new BitSet(new ulong[]{32768UL});
      public static readonly BitSet _LONG_in_limit391 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _OFFSET_in_offset414 = new BitSet(new ulong[]{32768UL});
      public static readonly BitSet _LONG_in_offset418 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _FIND_in_findquery442 = new BitSet(new ulong[]{4096UL});
      public static readonly BitSet _ID_in_findquery446 = new BitSet(new ulong[]{268435458UL});
      public static readonly BitSet _WHERE_in_findquery451 = new BitSet(new ulong[]{331776UL});
      public static readonly BitSet _conditions_in_findquery455 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _condition_in_conditions491 = new BitSet(new ulong[]{4194322UL});
      public static readonly BitSet _AND_in_conditions503 = new BitSet(new ulong[]{331776UL});
      public static readonly BitSet _OR_in_conditions509 = new BitSet(new ulong[]{331776UL});
      public static readonly BitSet _condition_in_conditions516 = new BitSet(new ulong[]{4194322UL});
      public static readonly BitSet _NOT_in_condition551 = new BitSet(new ulong[]{69632UL});
      public static readonly BitSet _condition_pos_in_condition557 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _LPAREN_in_condition_pos586 = new BitSet(new ulong[]{331776UL});
      public static readonly BitSet _conditions_in_condition_pos590 = new BitSet(new ulong[]{67108864UL});
      public static readonly BitSet _RPAREN_in_condition_pos592 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _predicate_in_condition_pos608 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _ID_in_predicate633 = new BitSet(new ulong[]{2105408UL});
      public static readonly BitSet _predicate_exp_in_predicate637 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _OPERATOR_in_predicate_exp668 = new BitSet(new ulong[]{134250496UL});
      public static readonly BitSet _value_in_predicate_exp672 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _LIKE_in_predicate_exp682 = new BitSet(new ulong[]{134250496UL});
      public static readonly BitSet _value_in_predicate_exp686 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _BETWEEN_in_predicate_exp696 = new BitSet(new ulong[]{134250496UL});
      public static readonly BitSet _value_in_predicate_exp700 = new BitSet(new ulong[]{16UL});
      public static readonly BitSet _AND_in_predicate_exp702 = new BitSet(new ulong[]{134250496UL});
      public static readonly BitSet _value_in_predicate_exp706 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _STRING_in_value733 = new BitSet(new ulong[]{2UL});
      public static readonly BitSet _LONG_in_value745 = new BitSet(new ulong[]{2UL});
    }
    #endregion Follow sets
  }
}
