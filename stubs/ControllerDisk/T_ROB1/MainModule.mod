MODULE MainModule
	PERS tooldata tGripper := [TRUE,[[0,0,150],[1,0,0,0]],[2,[0,0,50],[1,0,0,0],0,0,0]];
	TASK PERS wobjdata wTable := [FALSE,TRUE,"",[[800,-200,400],[1,0,0,0]],[[0,0,0],[1,0,0,0]]];
	CONST robtarget pHome := [[500,0,600],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
	CONST robtarget pPick := [[100,50,20],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
	CONST robtarget pPlace := [[300,-50,20],[0,0,1,0],[-1,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];
	VAR num nCount := 0;
	VAR intnum iStop;

	PROC main()
		MoveJ pHome, v1000, z50, tGripper;
		WHILE nCount < 3 DO
			PickPlace;
			nCount := nCount + 1;
		ENDWHILE
		IF Distance(pPick, pPlace) > 100 THEN
			MoveL pHome, v500, fine, tGripper;
		ELSE
			MoveJ pHome, v1000, z50, tGripper;
		ENDIF
	ENDPROC

	PROC PickPlace()
		MoveJ Offs(pPick, 0, 0, 100), v1000, z50, tGripper\WObj:=wTable;
		MoveL pPick, v200, fine, tGripper\WObj:=wTable;
		MoveL pPlace, v200, fine, tGripper\WObj:=wTable;
	ENDPROC

	FUNC num Distance(robtarget p1, robtarget p2)
		RETURN Sqrt(Pow(p1.trans.x - p2.trans.x, 2) + Pow(p1.trans.y - p2.trans.y, 2));
	ENDFUNC

	TRAP StopTrap
		nCount := 0;
	ENDTRAP
ENDMODULE
