namespace Codice.Client.Selector
{
    using Antlr.Runtime;

    /** <summary>A parser for selector configuration files</summary> */
    [System.CodeDom.Compiler.GeneratedCode("ANTLR", "3.5.1")]
    [System.CLSCompliant(false)]
    public class SelectorParser : Antlr.Runtime.Parser
    {
        public const int EOF = -1;
        public const int BASELINE = 4;
        public const int BR = 5;
        public const int BRANCH = 6;
        public const int BRANCHPERTASK = 7;
        public const int CHANGESET = 8;
        public const int CHECKOUT = 9;
        public const int CO = 10;
        public const int COMMENT = 11;
        public const int CUTINHERITANCE = 12;
        public const int DIGIT = 13;
        public const int ID = 14;
        public const int INT = 15;
        public const int LABEL = 16;
        public const int LB = 17;
        public const int MOUNT = 18;
        public const int NAME = 19;
        public const int NL = 20;
        public const int NORECURSIVE = 21;
        public const int PATH = 22;
        public const int REP = 23;
        public const int REPOSITORY = 24;
        public const int REVNO = 25;
        public const int ROOT = 26;
        public const int SH = 27;
        public const int SHELVE = 28;
        public const int SMARTBRANCH = 29;
        public const int WS = 30;

        public SelectorParser(Antlr.Runtime.ITokenStream input)
            : this(input, new Antlr.Runtime.RecognizerSharedState())
        {
        }

        private WorkspaceSelectorBuilder mBuilder = new WorkspaceSelectorBuilder();
        public Codice.CM.Common.Selectors.WorkspaceSelector mWorkspaceSelector = null;
        public string Errors = string.Empty;

        public SelectorParser(Antlr.Runtime.ITokenStream input, Antlr.Runtime.RecognizerSharedState state)
            : base(input, state)
        {
            Antlr.Runtime.Tree.ITreeAdaptor treeAdaptor = null;
            this.adaptor = treeAdaptor != null ? treeAdaptor : new Antlr.Runtime.Tree.CommonTreeAdaptor();
        }

        private Antlr.Runtime.Tree.ITreeAdaptor adaptor;

        public Antlr.Runtime.Tree.ITreeAdaptor TreeAdaptor
        {
            get
            {
                return adaptor;
            }

            set
            {
                this.adaptor = value;
            }
        }

        public override string[] TokenNames
        {
            get
            {
                return SelectorParser.tokenNames;
            }
        }

        public override string GrammarFileName
        {
            get
            {
                return "Selector.g3";
            }
        }

        private string RQ(string s)
        {
            return s.Replace("\"", string.Empty).
                     Replace("'", string.Empty);
        }

        public override void EmitErrorMessage(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return;

            this.Errors += msg + System.Environment.NewLine;
        }

        /**
         * The spec. !! After successfully invoking this rule, the user should prefer using mWorkspaceSelector
         * to get the WorkspaceSelector, instead of the returned tree.
         */
        [GrammarRule("selector")]
        public Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> selector()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken EOF2 = null;
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositoryrule1 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);
            Antlr.Runtime.Tree.CommonTree EOF2_tree = null;

            try
            {
                // Selector.g3:72:2: ( ( repositoryrule )+ EOF )
                // Selector.g3:72:4: ( repositoryrule )+ EOF
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    // Selector.g3:72:4: ( repositoryrule )+
                    int cnt1 = 0;
                    bool loop1 = true;
                    try
                    {
                        while (loop1)
                        {
                            int alt1 = 2;
                            switch (input.LA(1))
                            {
                                case REP:
                                case REPOSITORY:
                                    {
                                        alt1 = 1;
                                    }
                                    break;
                            }

                            switch (alt1)
                            {
                                case 1:
                                    // Selector.g3:0:0: repositoryrule
                                    {
                                        PushFollow(Follow._repositoryrule_in_selector97);
                                        repositoryrule1 = repositoryrule();

                                        PopFollow();

                                        adaptor.AddChild(root_0, repositoryrule1.Tree);
                                    }
                                    break;

                                default:
                                    if (cnt1 >= 1)
                                    {
                                        loop1 = false;
                                        break;
                                    }
                                    {
                                        EarlyExitException eee = new EarlyExitException(1, input);
                                        throw eee;
                                    }
                            }
                            cnt1++;
                        }

                    }
                    finally
                    {
                    }

                    EOF2 = (Antlr.Runtime.IToken)this.Match(input, EOF, Follow._EOF_in_selector100);
                    EOF2_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(EOF2);
                    adaptor.AddChild(root_0, EOF2_tree);


                    mWorkspaceSelector = mBuilder.BuildWorkspaceSelector();

                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "selector"

        // $ANTLR start "repositoryrule"
        // Selector.g3:74:1: repositoryrule : repositoryhead ( repositorymountrule )? ( repositoryrootrule )? repositorybody ;

        [GrammarRule("repositoryrule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositoryrule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositoryhead3 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositorymountrule4 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositoryrootrule5 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositorybody6 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);


            try
            {
                // Selector.g3:75:2: ( repositoryhead ( repositorymountrule )? ( repositoryrootrule )? repositorybody )
                // Selector.g3:75:4: repositoryhead ( repositorymountrule )? ( repositoryrootrule )? repositorybody
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    PushFollow(Follow._repositoryhead_in_repositoryrule121);
                    repositoryhead3 = repositoryhead();

                    PopFollow();

                    adaptor.AddChild(root_0, repositoryhead3.Tree);
                    // Selector.g3:76:2: ( repositorymountrule )?
                    int alt2 = 2;
                    int LA2_0 = input.LA(1);

                    if ((LA2_0 == MOUNT))
                    {
                        alt2 = 1;
                    }
                    switch (alt2)
                    {
                        case 1:
                            // Selector.g3:0:0: repositorymountrule
                            {
                                PushFollow(Follow._repositorymountrule_in_repositoryrule123);
                                repositorymountrule4 = repositorymountrule();

                                PopFollow();

                                adaptor.AddChild(root_0, repositorymountrule4.Tree);
                            }
                            break;

                    }

                    // Selector.g3:76:24: ( repositoryrootrule )?
                    int alt3 = 2;
                    int LA3_0 = input.LA(1);

                    if ((LA3_0 == ROOT))
                    {
                        alt3 = 1;
                    }
                    switch (alt3)
                    {
                        case 1:
                            // Selector.g3:0:0: repositoryrootrule
                            {
                                PushFollow(Follow._repositoryrootrule_in_repositoryrule126);
                                repositoryrootrule5 = repositoryrootrule();

                                PopFollow();

                                adaptor.AddChild(root_0, repositoryrootrule5.Tree);
                            }
                            break;

                    }

                    PushFollow(Follow._repositorybody_in_repositoryrule129);
                    repositorybody6 = repositorybody();

                    PopFollow();

                    adaptor.AddChild(root_0, repositorybody6.Tree);

                    mBuilder.AddItemSelectors();

                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "repositoryrule"

        // $ANTLR start "repositoryhead"
        // Selector.g3:79:1: repositoryhead : ( REP | REPOSITORY ) NAME ;

        [GrammarRule("repositoryhead")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositoryhead()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken set7 = null;
            Antlr.Runtime.IToken NAME8 = null;
            Antlr.Runtime.Tree.CommonTree set7_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME8_tree = null;

            try
            {
                // Selector.g3:80:2: ( ( REP | REPOSITORY ) NAME )
                // Selector.g3:80:4: ( REP | REPOSITORY ) NAME
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    set7 = (Antlr.Runtime.IToken)input.LT(1);
                    if ((input.LA(1) >= REP && input.LA(1) <= REPOSITORY))
                    {
                        input.Consume();
                        adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set7));
                        state.errorRecovery = false;
                    }
                    else
                    {
                        MismatchedSetException mse = new MismatchedSetException(null, input);
                        throw mse;
                    }

                    NAME8 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_repositoryhead160);
                    NAME8_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME8);
                    adaptor.AddChild(root_0, NAME8_tree);

                    mBuilder.CreateRepositorySelector(RQ((NAME8 != null ? NAME8.Text : null)));

                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "repositoryhead"

        // $ANTLR start "repositorymountrule"
        // Selector.g3:82:1: repositorymountrule : MOUNT NAME ;

        [GrammarRule("repositorymountrule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositorymountrule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken MOUNT9 = null;
            Antlr.Runtime.IToken NAME10 = null;
            Antlr.Runtime.Tree.CommonTree MOUNT9_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME10_tree = null;

            try
            {
                // Selector.g3:83:2: ( MOUNT NAME )
                // Selector.g3:83:4: MOUNT NAME
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    MOUNT9 = (Antlr.Runtime.IToken)this.Match(input, MOUNT, Follow._MOUNT_in_repositorymountrule181);
                    MOUNT9_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(MOUNT9);
                    adaptor.AddChild(root_0, MOUNT9_tree);

                    NAME10 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_repositorymountrule185);
                    NAME10_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME10);
                    adaptor.AddChild(root_0, NAME10_tree);

                    mBuilder.GetCurrentRepositorySelector().mount = RQ((NAME10 != null ? NAME10.Text : null));

                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "repositorymountrule"

        // $ANTLR start "repositoryrootrule"
        // Selector.g3:85:1: repositoryrootrule : ROOT NAME ;

        [GrammarRule("repositoryrootrule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositoryrootrule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken ROOT11 = null;
            Antlr.Runtime.IToken NAME12 = null;
            Antlr.Runtime.Tree.CommonTree ROOT11_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME12_tree = null;

            try
            {
                // Selector.g3:86:2: ( ROOT NAME )
                // Selector.g3:86:4: ROOT NAME
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    ROOT11 = (Antlr.Runtime.IToken)this.Match(input, ROOT, Follow._ROOT_in_repositoryrootrule206);
                    ROOT11_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(ROOT11);
                    adaptor.AddChild(root_0, ROOT11_tree);

                    NAME12 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_repositoryrootrule210);
                    NAME12_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME12);
                    adaptor.AddChild(root_0, NAME12_tree);

                    mBuilder.GetCurrentRepositorySelector().root = RQ((NAME12 != null ? NAME12.Text : null));

                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "repositoryrootrule"

        // $ANTLR start "repositorybody"
        // Selector.g3:89:1: repositorybody : ( pathrule itembody )+ ;

        [GrammarRule("repositorybody")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> repositorybody()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> pathrule13 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> itembody14 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);


            try
            {
                // Selector.g3:90:2: ( ( pathrule itembody )+ )
                // Selector.g3:90:4: ( pathrule itembody )+
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    // Selector.g3:90:4: ( pathrule itembody )+
                    int cnt4 = 0;
                    bool loop4 = true;
                    try
                    {
                        while (loop4)
                        {
                            int alt4 = 2;
                            int LA4_0 = input.LA(1);

                            if ((LA4_0 == PATH))
                            {
                                alt4 = 1;
                            }

                            switch (alt4)
                            {
                                case 1:
                                    // Selector.g3:91:3: pathrule itembody
                                    {
                                        PushFollow(Follow._pathrule_in_repositorybody232);
                                        pathrule13 = pathrule();

                                        PopFollow();

                                        adaptor.AddChild(root_0, pathrule13.Tree);
                                        PushFollow(Follow._itembody_in_repositorybody234);
                                        itembody14 = itembody();

                                        PopFollow();

                                        adaptor.AddChild(root_0, itembody14.Tree);
                                    }
                                    break;

                                default:
                                    if (cnt4 >= 1)
                                    {
                                        loop4 = false;
                                        break;
                                    }
                                    {
                                        EarlyExitException eee = new EarlyExitException(4, input);
                                        throw eee;
                                    }
                            }
                            cnt4++;
                        }

                    }
                    finally
                    {
                    }


                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "repositorybody"

        // $ANTLR start "pathrule"
        // Selector.g3:94:1: pathrule : PATH NAME ( NORECURSIVE )? ;

        [GrammarRule("pathrule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> pathrule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken PATH15 = null;
            Antlr.Runtime.IToken NAME16 = null;
            Antlr.Runtime.IToken NORECURSIVE17 = null;
            Antlr.Runtime.Tree.CommonTree PATH15_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME16_tree = null;
            Antlr.Runtime.Tree.CommonTree NORECURSIVE17_tree = null;

            try
            {
                // Selector.g3:95:2: ( PATH NAME ( NORECURSIVE )? )
                // Selector.g3:95:4: PATH NAME ( NORECURSIVE )?
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    PATH15 = (Antlr.Runtime.IToken)this.Match(input, PATH, Follow._PATH_in_pathrule255);
                    PATH15_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(PATH15);
                    adaptor.AddChild(root_0, PATH15_tree);

                    NAME16 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_pathrule259);
                    NAME16_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME16);
                    adaptor.AddChild(root_0, NAME16_tree);

                    mBuilder.CreateItemSelector(RQ((NAME16 != null ? NAME16.Text : null)));
                    // Selector.g3:97:4: ( NORECURSIVE )?
                    int alt5 = 2;
                    int LA5_0 = input.LA(1);

                    if ((LA5_0 == NORECURSIVE))
                    {
                        alt5 = 1;
                    }
                    switch (alt5)
                    {
                        case 1:
                            // Selector.g3:97:5: NORECURSIVE
                            {
                                NORECURSIVE17 = (Antlr.Runtime.IToken)this.Match(input, NORECURSIVE, Follow._NORECURSIVE_in_pathrule272);
                                NORECURSIVE17_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NORECURSIVE17);
                                adaptor.AddChild(root_0, NORECURSIVE17_tree);

                                mBuilder.GetCurrentItemSelector().recursive = false;
                            }
                            break;

                    }


                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "pathrule"

        // $ANTLR start "itembody"
        // Selector.g3:100:1: itembody : ( ( branchrule ( labelrule )? | labelrule ) ( checkoutrule )? | shelverule | taskperbranchrule | smartbranchrule );

        [GrammarRule("itembody")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> itembody()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> branchrule18 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> labelrule19 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> labelrule20 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> checkoutrule21 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> shelverule22 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> taskperbranchrule23 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);

            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> smartbranchrule24 = default(Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>);


            try
            {
                // Selector.g3:101:2: ( ( branchrule ( labelrule )? | labelrule ) ( checkoutrule )? | shelverule | taskperbranchrule | smartbranchrule )
                int alt8 = 4;
                switch (input.LA(1))
                {
                    case BR:
                    case BRANCH:
                    case LABEL:
                    case LB:
                        {
                            alt8 = 1;
                        }
                        break;
                    case SH:
                    case SHELVE:
                        {
                            alt8 = 2;
                        }
                        break;
                    case BRANCHPERTASK:
                        {
                            alt8 = 3;
                        }
                        break;
                    case SMARTBRANCH:
                        {
                            alt8 = 4;
                        }
                        break;
                    default:
                        {
                            NoViableAltException nvae = new NoViableAltException("", 9, 0, input, 1);
                            throw nvae;
                        }

                }

                switch (alt8)
                {
                    case 1:
                        // Selector.g3:101:4: ( branchrule ( labelrule )? | labelrule ) ( checkoutrule )?
                        {
                            root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                            // Selector.g3:101:4: ( branchrule ( labelrule )? | labelrule )
                            int alt7 = 2;
                            int LA7_0 = input.LA(1);

                            if (((LA7_0 >= BR && LA7_0 <= BRANCH)))
                            {
                                alt7 = 1;
                            }
                            else if (((LA7_0 >= LABEL && LA7_0 <= LB)))
                            {
                                alt7 = 2;
                            }
                            else
                            {
                                NoViableAltException nvae = new NoViableAltException("", 7, 0, input, 1);
                                throw nvae;
                            }
                            switch (alt7)
                            {
                                case 1:
                                    // Selector.g3:102:3: branchrule ( labelrule )?
                                    {
                                        PushFollow(Follow._branchrule_in_itembody299);
                                        branchrule18 = branchrule();

                                        PopFollow();

                                        adaptor.AddChild(root_0, branchrule18.Tree);
                                        // Selector.g3:103:3: ( labelrule )?
                                        int alt6 = 2;
                                        int LA6_0 = input.LA(1);

                                        if (((LA6_0 >= LABEL && LA6_0 <= LB)))
                                        {
                                            alt6 = 1;
                                        }
                                        switch (alt6)
                                        {
                                            case 1:
                                                // Selector.g3:0:0: labelrule
                                                {
                                                    PushFollow(Follow._labelrule_in_itembody302);
                                                    labelrule19 = labelrule();

                                                    PopFollow();

                                                    adaptor.AddChild(root_0, labelrule19.Tree);
                                                }
                                                break;

                                        }

                                    }
                                    break;
                                case 2:
                                    // Selector.g3:105:5: labelrule
                                    {
                                        PushFollow(Follow._labelrule_in_itembody310);
                                        labelrule20 = labelrule();

                                        PopFollow();

                                        adaptor.AddChild(root_0, labelrule20.Tree);
                                    }
                                    break;

                            }

                            // Selector.g3:108:3: ( checkoutrule )?
                            int alt9 = 2;
                            int LA9_0 = input.LA(1);

                            if (((LA9_0 >= CHECKOUT && LA9_0 <= CO)))
                            {
                                alt9 = 1;
                            }
                            switch (alt9)
                            {
                                case 1:
                                    // Selector.g3:0:0: checkoutrule
                                    {
                                        PushFollow(Follow._checkoutrule_in_itembody315);
                                        checkoutrule21 = checkoutrule();

                                        PopFollow();

                                        adaptor.AddChild(root_0, checkoutrule21.Tree);
                                    }
                                    break;

                            }

                        }
                        break;
                    case 2:
                        // Selector.g3:110:4: shelverule
                        {
                            root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                            PushFollow(Follow._shelverule_in_itembody330);
                            shelverule22 = shelverule();

                            PopFollow();

                            adaptor.AddChild(root_0, shelverule22.Tree);
                        }
                        break;
                    case 3:
                        // Selector.g3:112:4: taskperbranchrule
                        {
                            root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                            PushFollow(Follow._taskperbranchrule_in_itembody342);
                            taskperbranchrule23 = taskperbranchrule();

                            PopFollow();

                            adaptor.AddChild(root_0, taskperbranchrule23.Tree);
                        }
                        break;
                    case 4:
                        // Selector.g3:113:4: smartbranchrule
                        {
                            root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                            PushFollow(Follow._smartbranchrule_in_itembody354);
                            smartbranchrule24 = smartbranchrule();

                            PopFollow();

                            adaptor.AddChild(root_0, smartbranchrule24.Tree);
                        }
                        break;

                }
                retval.Stop = input.LT(-1);

                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "itembody"

        // $ANTLR start "branchrule"
        // Selector.g3:115:1: branchrule : ( BR | BRANCH ) NAME ( ( REVNO NAME ) | ( CHANGESET NAME ) )? ( CUTINHERITANCE NAME )? ;

        [GrammarRule("branchrule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> branchrule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken set25 = null;
            Antlr.Runtime.IToken NAME26 = null;
            Antlr.Runtime.IToken REVNO27 = null;
            Antlr.Runtime.IToken NAME28 = null;
            Antlr.Runtime.IToken CHANGESET29 = null;
            Antlr.Runtime.IToken NAME30 = null;
            Antlr.Runtime.IToken CUTINHERITANCE31 = null;
            Antlr.Runtime.IToken NAME32 = null;
            Antlr.Runtime.Tree.CommonTree set25_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME26_tree = null;
            Antlr.Runtime.Tree.CommonTree REVNO27_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME28_tree = null;
            Antlr.Runtime.Tree.CommonTree CHANGESET29_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME30_tree = null;
            Antlr.Runtime.Tree.CommonTree CUTINHERITANCE31_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME32_tree = null;

            try
            {
                // Selector.g3:116:2: ( ( BR | BRANCH ) NAME ( ( REVNO NAME ) | ( CHANGESET NAME ) )? ( CUTINHERITANCE NAME )? )
                // Selector.g3:116:4: ( BR | BRANCH ) NAME ( ( REVNO NAME ) | ( CHANGESET NAME ) )? ( CUTINHERITANCE NAME )?
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    set25 = (Antlr.Runtime.IToken)input.LT(1);
                    if ((input.LA(1) >= BR && input.LA(1) <= BRANCH))
                    {
                        input.Consume();
                        adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set25));
                        state.errorRecovery = false;
                    }
                    else
                    {
                        MismatchedSetException mse = new MismatchedSetException(null, input);
                        throw mse;
                    }

                    NAME26 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_branchrule383);
                    NAME26_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME26);
                    adaptor.AddChild(root_0, NAME26_tree);

                    mBuilder.CreateBranchSelector(RQ((NAME26 != null ? NAME26.Text : null)));
                    // Selector.g3:118:5: ( ( REVNO NAME ) | ( CHANGESET NAME ) )?
                    int alt10 = 3;
                    int LA10_0 = input.LA(1);

                    if ((LA10_0 == REVNO))
                    {
                        alt10 = 1;
                    }
                    else if ((LA10_0 == CHANGESET))
                    {
                        alt10 = 2;
                    }
                    switch (alt10)
                    {
                        case 1:
                            // Selector.g3:119:3: ( REVNO NAME )
                            {
                                // Selector.g3:119:3: ( REVNO NAME )
                                // Selector.g3:120:3: REVNO NAME
                                {
                                    REVNO27 = (Antlr.Runtime.IToken)this.Match(input, REVNO, Follow._REVNO_in_branchrule398);
                                    REVNO27_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(REVNO27);
                                    adaptor.AddChild(root_0, REVNO27_tree);

                                    NAME28 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_branchrule402);
                                    NAME28_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME28);
                                    adaptor.AddChild(root_0, NAME28_tree);

                                    mBuilder.GetCurrentItemSelector().branch.revno = RQ((NAME28 != null ? NAME28.Text : null));
                                }

                            }
                            break;
                        case 2:
                            // Selector.g3:126:5: ( CHANGESET NAME )
                            {
                                // Selector.g3:126:5: ( CHANGESET NAME )
                                // Selector.g3:127:3: CHANGESET NAME
                                {
                                    CHANGESET29 = (Antlr.Runtime.IToken)this.Match(input, CHANGESET, Follow._CHANGESET_in_branchrule422);
                                    CHANGESET29_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(CHANGESET29);
                                    adaptor.AddChild(root_0, CHANGESET29_tree);

                                    NAME30 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_branchrule426);
                                    NAME30_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME30);
                                    adaptor.AddChild(root_0, NAME30_tree);

                                    mBuilder.GetCurrentItemSelector().branch.changeset = RQ((NAME30 != null ? NAME30.Text : null));
                                }

                            }
                            break;

                    }
                    // Selector.g3:133:5: ( CUTINHERITANCE NAME )?
                    int alt11 = 2;
                    int LA11_0 = input.LA(1);

                    if ((LA11_0 == CUTINHERITANCE))
                    {
                        alt11 = 1;
                    }
                    switch (alt11)
                    {
                        case 1:
                            // Selector.g3:134:3: CUTINHERITANCE NAME
                            {
                                CUTINHERITANCE31 = (Antlr.Runtime.IToken)this.Match(input, CUTINHERITANCE, Follow._CUTINHERITANCE_in_branchrule445);
                                CUTINHERITANCE31_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(CUTINHERITANCE31);
                                adaptor.AddChild(root_0, CUTINHERITANCE31_tree);

                                NAME32 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_branchrule449);
                                NAME32_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME32);
                                adaptor.AddChild(root_0, NAME32_tree);

                                mBuilder.GetCurrentItemSelector().branch.cutInheritance = RQ((NAME32 != null ? NAME32.Text : null));
                            }
                            break;

                    }


                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "branchrule"

        // $ANTLR start "labelrule"
        // Selector.g3:140:1: labelrule : ( LABEL | LB ) NAME ;

        [GrammarRule("labelrule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> labelrule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken set33 = null;
            Antlr.Runtime.IToken NAME34 = null;
            Antlr.Runtime.Tree.CommonTree set33_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME34_tree = null;

            try
            {
                // Selector.g3:141:2: ( ( LABEL | LB ) NAME )
                // Selector.g3:141:4: ( LABEL | LB ) NAME
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    set33 = (Antlr.Runtime.IToken)input.LT(1);
                    if ((input.LA(1) >= LABEL && input.LA(1) <= LB))
                    {
                        input.Consume();
                        adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set33));
                        state.errorRecovery = false;
                    }
                    else
                    {
                        MismatchedSetException mse = new MismatchedSetException(null, input);
                        throw mse;
                    }

                    NAME34 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_labelrule482);
                    NAME34_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME34);
                    adaptor.AddChild(root_0, NAME34_tree);

                    mBuilder.CreateLabelSelector(RQ((NAME34 != null ? NAME34.Text : null)));

                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "labelrule"

        // $ANTLR start "shelverule"
        // Selector.g3:146:1: shelverule : ( SH | SHELVE ) NAME ;

        [GrammarRule("shelverule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> shelverule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken set35 = null;
            Antlr.Runtime.IToken NAME36 = null;
            Antlr.Runtime.Tree.CommonTree set35_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME36_tree = null;

            try
            {
                // Selector.g3:147:2: ( ( SH | SHELVE ) NAME )
                // Selector.g3:147:4: ( SH | SHELVE ) NAME
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    set35 = (Antlr.Runtime.IToken)input.LT(1);
                    if ((input.LA(1) >= SH && input.LA(1) <= SHELVE))
                    {
                        input.Consume();
                        adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set35));
                        state.errorRecovery = false;
                    }
                    else
                    {
                        MismatchedSetException mse = new MismatchedSetException(null, input);
                        throw mse;
                    }

                    NAME36 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_shelverule511);
                    NAME36_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME36);
                    adaptor.AddChild(root_0, NAME36_tree);

                    mBuilder.CreateShelveSelector(RQ((NAME36 != null ? NAME36.Text : null)));

                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "shelverule"

        // $ANTLR start "checkoutrule"
        // Selector.g3:152:1: checkoutrule : ( CHECKOUT | CO ) NAME ;

        [GrammarRule("checkoutrule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> checkoutrule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken set37 = null;
            Antlr.Runtime.IToken NAME38 = null;
            Antlr.Runtime.Tree.CommonTree set37_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME38_tree = null;

            try
            {
                // Selector.g3:153:2: ( ( CHECKOUT | CO ) NAME )
                // Selector.g3:153:4: ( CHECKOUT | CO ) NAME
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    set37 = (Antlr.Runtime.IToken)input.LT(1);
                    if ((input.LA(1) >= CHECKOUT && input.LA(1) <= CO))
                    {
                        input.Consume();
                        adaptor.AddChild(root_0, (Antlr.Runtime.Tree.CommonTree)adaptor.Create(set37));
                        state.errorRecovery = false;
                    }
                    else
                    {
                        MismatchedSetException mse = new MismatchedSetException(null, input);
                        throw mse;
                    }

                    NAME38 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_checkoutrule540);
                    NAME38_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME38);
                    adaptor.AddChild(root_0, NAME38_tree);

                    mBuilder.CreateCheckoutBranch(RQ((NAME38 != null ? NAME38.Text : null)));

                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "checkoutrule"

        // $ANTLR start "taskperbranchrule"
        // Selector.g3:156:1: taskperbranchrule : BRANCHPERTASK NAME ( BASELINE NAME )? ;

        [GrammarRule("taskperbranchrule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> taskperbranchrule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken BRANCHPERTASK39 = null;
            Antlr.Runtime.IToken NAME40 = null;
            Antlr.Runtime.IToken BASELINE41 = null;
            Antlr.Runtime.IToken NAME42 = null;
            Antlr.Runtime.Tree.CommonTree BRANCHPERTASK39_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME40_tree = null;
            Antlr.Runtime.Tree.CommonTree BASELINE41_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME42_tree = null;

            try
            {
                // Selector.g3:157:2: ( BRANCHPERTASK NAME ( BASELINE NAME )? )
                // Selector.g3:157:4: BRANCHPERTASK NAME ( BASELINE NAME )?
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    BRANCHPERTASK39 = (Antlr.Runtime.IToken)this.Match(input, BRANCHPERTASK, Follow._BRANCHPERTASK_in_taskperbranchrule559);
                    BRANCHPERTASK39_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(BRANCHPERTASK39);
                    adaptor.AddChild(root_0, BRANCHPERTASK39_tree);

                    NAME40 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_taskperbranchrule563);
                    NAME40_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME40);
                    adaptor.AddChild(root_0, NAME40_tree);

                    string branchName = RQ((NAME40 != null ? NAME40.Text : null));

                    mBuilder.CreateBranchSelector(branchName);
                    mBuilder.CreateCheckoutBranch(branchName);
                    // Selector.g3:159:4: ( BASELINE NAME )?
                    int alt12 = 2;
                    int LA12_0 = input.LA(1);

                    if ((LA12_0 == BASELINE))
                    {
                        alt12 = 1;
                    }
                    switch (alt12)
                    {
                        case 1:
                            // Selector.g3:159:5: BASELINE NAME
                            {
                                BASELINE41 = (Antlr.Runtime.IToken)this.Match(input, BASELINE, Follow._BASELINE_in_taskperbranchrule582);
                                BASELINE41_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(BASELINE41);
                                adaptor.AddChild(root_0, BASELINE41_tree);

                                NAME42 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_taskperbranchrule586);
                                NAME42_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME42);
                                adaptor.AddChild(root_0, NAME42_tree);

                                mBuilder.CreateLabelSelector(RQ((NAME42 != null ? NAME42.Text : null)));
                            }
                            break;

                    }


                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "taskperbranchrule"

        // $ANTLR start "smartbranchrule"
        // Selector.g3:165:1: smartbranchrule : SMARTBRANCH NAME ( ( CHANGESET NAME ) | ( LABEL NAME ) )? ;

        [GrammarRule("smartbranchrule")]
        private Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> smartbranchrule()
        {
            Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken> retval = new Antlr.Runtime.AstParserRuleReturnScope<Antlr.Runtime.Tree.CommonTree, Antlr.Runtime.IToken>();
            retval.Start = input.LT(1);

            Antlr.Runtime.Tree.CommonTree root_0 = null;

            Antlr.Runtime.IToken SMARTBRANCH43 = null;
            Antlr.Runtime.IToken NAME44 = null;
            Antlr.Runtime.IToken CHANGESET45 = null;
            Antlr.Runtime.IToken NAME46 = null;
            Antlr.Runtime.IToken LABEL47 = null;
            Antlr.Runtime.IToken NAME48 = null;
            Antlr.Runtime.Tree.CommonTree SMARTBRANCH43_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME44_tree = null;
            Antlr.Runtime.Tree.CommonTree CHANGESET45_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME46_tree = null;
            Antlr.Runtime.Tree.CommonTree LABEL47_tree = null;
            Antlr.Runtime.Tree.CommonTree NAME48_tree = null;

            try
            {
                // Selector.g3:166:2: ( SMARTBRANCH NAME ( ( CHANGESET NAME ) | ( LABEL NAME ) )? )
                // Selector.g3:166:4: SMARTBRANCH NAME ( ( CHANGESET NAME ) | ( LABEL NAME ) )?
                {
                    root_0 = (Antlr.Runtime.Tree.CommonTree)adaptor.Nil();

                    SMARTBRANCH43 = (Antlr.Runtime.IToken)this.Match(input, SMARTBRANCH, Follow._SMARTBRANCH_in_smartbranchrule611);
                    SMARTBRANCH43_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(SMARTBRANCH43);
                    adaptor.AddChild(root_0, SMARTBRANCH43_tree);

                    NAME44 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_smartbranchrule615);
                    NAME44_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME44);
                    adaptor.AddChild(root_0, NAME44_tree);

                    string branch = RQ((NAME44 != null ? NAME44.Text : null));
                    mBuilder.CreateSmartBranchSelector(branch);
                    // Selector.g3:168:4: ( ( CHANGESET NAME ) | ( LABEL NAME ) )?
                    int alt13 = 3;
                    int LA13_0 = input.LA(1);

                    if ((LA13_0 == CHANGESET))
                    {
                        alt13 = 1;
                    }
                    else if ((LA13_0 == LABEL))
                    {
                        alt13 = 2;
                    }
                    switch (alt13)
                    {
                        case 1:
                            // Selector.g3:169:3: ( CHANGESET NAME )
                            {
                                // Selector.g3:169:3: ( CHANGESET NAME )
                                // Selector.g3:170:3: CHANGESET NAME
                                {
                                    CHANGESET45 = (Antlr.Runtime.IToken)this.Match(input, CHANGESET, Follow._CHANGESET_in_smartbranchrule639);
                                    CHANGESET45_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(CHANGESET45);
                                    adaptor.AddChild(root_0, CHANGESET45_tree);

                                    NAME46 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_smartbranchrule643);
                                    NAME46_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME46);
                                    adaptor.AddChild(root_0, NAME46_tree);

                                    mBuilder.GetCurrentItemSelector().branch.changeset = RQ((NAME46 != null ? NAME46.Text : null));
                                }

                            }
                            break;
                        case 2:
                            // Selector.g3:174:5: ( LABEL NAME )
                            {
                                // Selector.g3:174:5: ( LABEL NAME )
                                // Selector.g3:175:3: LABEL NAME
                                {
                                    LABEL47 = (Antlr.Runtime.IToken)this.Match(input, LABEL, Follow._LABEL_in_smartbranchrule662);
                                    LABEL47_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(LABEL47);
                                    adaptor.AddChild(root_0, LABEL47_tree);

                                    NAME48 = (Antlr.Runtime.IToken)this.Match(input, NAME, Follow._NAME_in_smartbranchrule666);
                                    NAME48_tree = (Antlr.Runtime.Tree.CommonTree)adaptor.Create(NAME48);
                                    adaptor.AddChild(root_0, NAME48_tree);

                                    mBuilder.CreateLabelSelector(RQ((NAME48 != null ? NAME48.Text : null)));

                                }

                            }
                            break;

                    }


                    retval.Stop = input.LT(-1);

                    retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.RulePostProcessing(root_0);
                    adaptor.SetTokenBoundaries(retval.Tree, (Antlr.Runtime.IToken)retval.Start, (Antlr.Runtime.IToken)retval.Stop);
                }

            }
            catch (Antlr.Runtime.RecognitionException re)
            {
                ReportError(re);
                Recover(input, re);
                retval.Tree = (Antlr.Runtime.Tree.CommonTree)adaptor.ErrorNode(input, (Antlr.Runtime.IToken)retval.Start, input.LT(-1), re);

            }
            finally
            {
            }
            return retval;

        }

        // $ANTLR end "smartbranchrule"

        internal static readonly string[] tokenNames = new string[] {
		"<invalid>", 
		"<EOR>", 
		"<DOWN>", 
		"<UP>", 
		"BASELINE", 
		"BR", 
		"BRANCH", 
		"BRANCHPERTASK", 
		"CHANGESET", 
		"CHECKOUT", 
		"CO", 
		"COMMENT", 
		"CUTINHERITANCE", 
		"DIGIT", 
		"ID", 
		"INT", 
		"LABEL", 
		"LB", 
		"MOUNT", 
		"NAME", 
		"NL", 
		"NORECURSIVE", 
		"PATH", 
		"REP", 
		"REPOSITORY", 
		"REVNO", 
		"ROOT", 
		"SH", 
		"SHELVE", 
		"SMARTBRANCH", 
		"WS"
    };

        private static class Follow
        {
            public static readonly Antlr.Runtime.BitSet _repositoryrule_in_selector97;
            public static readonly Antlr.Runtime.BitSet _EOF_in_selector100;
            public static readonly Antlr.Runtime.BitSet _repositoryhead_in_repositoryrule121;
            public static readonly Antlr.Runtime.BitSet _repositorymountrule_in_repositoryrule123;
            public static readonly Antlr.Runtime.BitSet _repositoryrootrule_in_repositoryrule126;
            public static readonly Antlr.Runtime.BitSet _repositorybody_in_repositoryrule129;
            public static readonly Antlr.Runtime.BitSet _set_in_repositoryhead150;
            public static readonly Antlr.Runtime.BitSet _NAME_in_repositoryhead160;
            public static readonly Antlr.Runtime.BitSet _MOUNT_in_repositorymountrule181;
            public static readonly Antlr.Runtime.BitSet _NAME_in_repositorymountrule185;
            public static readonly Antlr.Runtime.BitSet _ROOT_in_repositoryrootrule206;
            public static readonly Antlr.Runtime.BitSet _NAME_in_repositoryrootrule210;
            public static readonly Antlr.Runtime.BitSet _pathrule_in_repositorybody232;
            public static readonly Antlr.Runtime.BitSet _itembody_in_repositorybody234;
            public static readonly Antlr.Runtime.BitSet _PATH_in_pathrule255;
            public static readonly Antlr.Runtime.BitSet _NAME_in_pathrule259;
            public static readonly Antlr.Runtime.BitSet _NORECURSIVE_in_pathrule272;
            public static readonly Antlr.Runtime.BitSet _branchrule_in_itembody299;
            public static readonly Antlr.Runtime.BitSet _labelrule_in_itembody302;
            public static readonly Antlr.Runtime.BitSet _labelrule_in_itembody310;
            public static readonly Antlr.Runtime.BitSet _checkoutrule_in_itembody315;
            public static readonly Antlr.Runtime.BitSet _shelverule_in_itembody330;
            public static readonly Antlr.Runtime.BitSet _taskperbranchrule_in_itembody342;
            public static readonly Antlr.Runtime.BitSet _smartbranchrule_in_itembody354;
            public static readonly Antlr.Runtime.BitSet _set_in_branchrule373;
            public static readonly Antlr.Runtime.BitSet _NAME_in_branchrule383;
            public static readonly Antlr.Runtime.BitSet _REVNO_in_branchrule398;
            public static readonly Antlr.Runtime.BitSet _NAME_in_branchrule402;
            public static readonly Antlr.Runtime.BitSet _CHANGESET_in_branchrule422;
            public static readonly Antlr.Runtime.BitSet _NAME_in_branchrule426;
            public static readonly Antlr.Runtime.BitSet _CUTINHERITANCE_in_branchrule445;
            public static readonly Antlr.Runtime.BitSet _NAME_in_branchrule449;
            public static readonly Antlr.Runtime.BitSet _set_in_labelrule472;
            public static readonly Antlr.Runtime.BitSet _NAME_in_labelrule482;
            public static readonly Antlr.Runtime.BitSet _set_in_shelverule501;
            public static readonly Antlr.Runtime.BitSet _NAME_in_shelverule511;
            public static readonly Antlr.Runtime.BitSet _set_in_checkoutrule530;
            public static readonly Antlr.Runtime.BitSet _NAME_in_checkoutrule540;
            public static readonly Antlr.Runtime.BitSet _BRANCHPERTASK_in_taskperbranchrule559;
            public static readonly Antlr.Runtime.BitSet _NAME_in_taskperbranchrule563;
            public static readonly Antlr.Runtime.BitSet _BASELINE_in_taskperbranchrule582;
            public static readonly Antlr.Runtime.BitSet _NAME_in_taskperbranchrule586;
            public static readonly Antlr.Runtime.BitSet _SMARTBRANCH_in_smartbranchrule611;
            public static readonly Antlr.Runtime.BitSet _NAME_in_smartbranchrule615;
            public static readonly Antlr.Runtime.BitSet _CHANGESET_in_smartbranchrule639;
            public static readonly Antlr.Runtime.BitSet _NAME_in_smartbranchrule643;
            public static readonly Antlr.Runtime.BitSet _LABEL_in_smartbranchrule662;
            public static readonly Antlr.Runtime.BitSet _NAME_in_smartbranchrule666;
            static Follow()
            {
                {
                    ulong[] data = new ulong[1];
                    _repositoryrule_in_selector97 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _EOF_in_selector100 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 71565312UL;
                    _repositoryhead_in_repositoryrule121 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 71303168UL;
                    _repositorymountrule_in_repositoryrule123 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 4194304UL;
                    _repositoryrootrule_in_repositoryrule126 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _repositorybody_in_repositoryrule129 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _set_in_repositoryhead150 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_repositoryhead160 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _MOUNT_in_repositorymountrule181 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_repositorymountrule185 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _ROOT_in_repositoryrootrule206 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_repositoryrootrule210 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 939720928UL;
                    _pathrule_in_repositorybody232 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 4194306UL;
                    _itembody_in_repositorybody234 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _PATH_in_pathrule255 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2097154UL;
                    _NAME_in_pathrule259 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NORECURSIVE_in_pathrule272 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 198146UL;
                    _branchrule_in_itembody299 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 1538UL;
                    _labelrule_in_itembody302 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 1538UL;
                    _labelrule_in_itembody310 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _checkoutrule_in_itembody315 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _shelverule_in_itembody330 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _taskperbranchrule_in_itembody342 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _smartbranchrule_in_itembody354 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _set_in_branchrule373 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 33558786UL;
                    _NAME_in_branchrule383 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _REVNO_in_branchrule398 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 4098UL;
                    _NAME_in_branchrule402 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _CHANGESET_in_branchrule422 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 4098UL;
                    _NAME_in_branchrule426 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _CUTINHERITANCE_in_branchrule445 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_branchrule449 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _set_in_labelrule472 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_labelrule482 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _set_in_shelverule501 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_shelverule511 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _set_in_checkoutrule530 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_checkoutrule540 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _BRANCHPERTASK_in_taskperbranchrule559 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 18UL;
                    _NAME_in_taskperbranchrule563 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _BASELINE_in_taskperbranchrule582 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_taskperbranchrule586 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _SMARTBRANCH_in_smartbranchrule611 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 65794UL;
                    _NAME_in_smartbranchrule615 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _CHANGESET_in_smartbranchrule639 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_smartbranchrule643 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 524288UL;
                    _LABEL_in_smartbranchrule662 = new Antlr.Runtime.BitSet(data);
                }
                {
                    ulong[] data = new ulong[1];
                    data[0] = 2UL;
                    _NAME_in_smartbranchrule666 = new Antlr.Runtime.BitSet(data);
                }
            }
        }
    }
}
