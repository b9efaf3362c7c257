MODULE MainModule
	CONST robtarget pStart := [[400,100,500],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];

	PROC main()
		MoveJ pStart, v1000, fine, tool0;
	ENDPROC
ENDMODULE
