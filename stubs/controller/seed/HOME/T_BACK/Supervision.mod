MODULE Supervision
  VAR num nTicks:=0;

  PROC main()
    WHILE TRUE DO
      Incr nTicks;
      WaitTime 0.1;
    ENDWHILE
  ENDPROC
ENDMODULE
